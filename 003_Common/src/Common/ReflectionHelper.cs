/*
 * Reads and writes members by a dotted path such as 'Address.City'. GetStartName and GetFinishName
 * split the path at the first dot. GetValue looks up the first segment as a public property, then
 * as a public field, on the entity type and recurses on the rest. SetValue walks to the parent
 * with GetValue and assigns the last segment. GetEntityType replaces proxy types with their base
 * type, and GetPropertyType unwraps generic property types.
 */
using System;
using System.Reflection;

namespace Common
{
    public class ReflectionHelper
    {
        #region FindProperty

        public static object GetValue(object dataObject, string propertyName)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // 'this' returns the object itself, but only when it is the whole path.
            if (propertyName == "this")
            {
                return dataObject;
            }

            string startPropertyName = GetStartName(propertyName);
            string finishPropertyName = GetFinishName(propertyName);

            object value = null;

            // Looks members up on the entity type instead of the runtime type, so proxy subclasses
            // resolve through their base type.
            System.Type objectType = GetEntityType(dataObject);

            PropertyInfo propertyInfo = objectType.GetProperty(startPropertyName);
            if (propertyInfo == null)
            {
                FieldInfo fieldInfo = objectType.GetField(startPropertyName);
                if (fieldInfo == null)
                {
                    throw new ArgumentException(string.Format("Property or field '{0}' is not found.", startPropertyName));
                }

                value = fieldInfo.GetValue(dataObject);
            }
            else
            {
                value = propertyInfo.GetValue(dataObject, null);
            }

            // A null step ends the walk with null instead of throwing, e.g. 'Owner.Name' with
            // Owner null gives null.
            if (value == null || finishPropertyName.Length == 0)
            {
                return value;
            }

            return GetValue(value, finishPropertyName);
        }

        public static void SetValue(object dataObject, string propertyName, object value)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            string startPropertyName = GetStartName(propertyName);
            string finishPropertyName = GetFinishName(propertyName);

            // With a single segment left, the member is assigned directly.
            if (finishPropertyName.Length == 0)
            {
                System.Type objectType = GetEntityType(dataObject);

                PropertyInfo propertyInfo = objectType.GetProperty(startPropertyName);
                if (propertyInfo == null)
                {
                    FieldInfo fieldInfo = objectType.GetField(startPropertyName);
                    if (fieldInfo == null)
                    {
                        throw new ArgumentException(string.Format("Property or field '{0}' is not found.", startPropertyName));
                    }

                    fieldInfo.SetValue(dataObject, value);
                }
                else
                {
                    propertyInfo.SetValue(dataObject, value, null);
                }

                return;
            }

            // Unlike in GetValue, a null parent here is an error, since there is nothing to assign
            // on.
            object parent = GetValue(dataObject, startPropertyName);
            if (parent == null)
            {
                throw new ArgumentException(string.Format("Parent property or field '{0}' is null.", startPropertyName));
            }

            SetValue(parent, finishPropertyName, value);
        }

        public static string GetStartName(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // Example: 'A.B.C' gives start 'A' and finish 'B.C', while 'A' gives start 'A' and an
            // empty finish.
            int index = propertyName.IndexOf('.');
            if (index < 0)
            {
                return propertyName;
            }

            return propertyName.Substring(0, index);
        }

        public static string GetFinishName(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            int index = propertyName.IndexOf('.');
            if (index < 0)
            {
                return string.Empty;
            }

            return propertyName.Substring(index + 1);
        }

        #endregion

        #region GetEntityType

        public static System.Type GetEntityType(object entity)
        {
            // entity must not be null, or GetType throws NullReferenceException.
            System.Type type = entity.GetType();

            //detect proxy
            if (entity is IPersistEntity && type.FullName != ((IPersistEntity)entity).ObjectType)
            {
                type = type.BaseType;
            }

            return type;
        }

        #endregion

        #region PropertyType

        public static System.Type GetPropertyType(System.Type objectType, string propertyName)
        {
            if(objectType == null)
            {
                return null;
            }

            // GetProperty returns null for an unknown name, and the overload below turns that into
            // a null result.
            return GetPropertyType(objectType.GetProperty(propertyName));
        }

        public static Type GetPropertyType(PropertyInfo info)
        {
            if(info == null)
            {
                return null;
            }

            Type propertyType = info.PropertyType;
            // Any generic type yields its first type argument, so int? gives int and List<string>
            // gives string.
            if (propertyType.IsGenericType)
            {
                Type[] args = propertyType.GetGenericArguments();
                if (args.Length > 0)
                {
                    propertyType = args[0];
                }
            }

            return propertyType;
        }

        #endregion
    }
}
