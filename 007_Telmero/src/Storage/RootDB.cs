/*
 * In-memory store of persistent entities with two registries. Content-model entities share
 * PersistEntity's namespace; they are held strongly in the inherited _objects by Guid and in
 * _typeObjects under their exact runtime type. Every other entity is held only through a weak
 * GCHandle in _gameObjects, so it can be collected once nothing else references it, and
 * ReduceMemory later frees the dead handles. CreateObject hands out entities with a fresh Guid and
 * a descending negative id, and SaveObject registers them. The GetList and FindObject queries read
 * both registries with subtype matching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using ContentModel;
using Storage;
using Storage.DB;

namespace Telmero.Storage
{
    [Serializable]
    public class RootDB : MemoryDB
    {
        /// <summary>
        /// Counts downward. GetNextId decrements before returning, so after Initialize the first id
        /// handed out is -5001.
        /// </summary>
        private long _idSequence = 0;
        /// <summary>
        /// Weak handles keyed by Guid for entities outside the content model. A handle whose Target
        /// has become null means the entity was collected.
        /// </summary>
        private Dictionary<Guid, GCHandle> _gameObjects = new Dictionary<Guid, GCHandle>();

        public RootDB()
        {
        }

        /// <summary>
        /// Starts from the given database's Objects and TypeObjects. The weak registry starts empty
        /// and the id sequence stays at 0 until Initialize runs.
        /// </summary>
        public RootDB(MemoryDB memoryDB)
        {
            _objects = memoryDB.Objects;
            _typeObjects = memoryDB.TypeObjects;
        }

        public Dictionary<Guid, GCHandle> GameObjects
        {
            get
            {
                return _gameObjects;
            }
            set
            {
                _gameObjects = value;
            }
        }

        public long IdSequence
        {
            get
            {
                return _idSequence;
            }
            set
            {
                _idSequence = value;
            }
        }
        
        public void Initialize()
        {
            _idSequence = -5000;
        }

        public PersistEntity GetObject(Guid guid)
        {
            // Content-model entities are looked up first, then a weak handle is tried. A collected
            // entity or an unknown Guid gives null.
            PersistEntity result;
            if(_objects.TryGetValue(guid, out result))
            {
                return result;
            }
           
            GCHandle handle;
            if (_gameObjects.TryGetValue(guid, out handle) && handle.Target != null)
            {
                return handle.Target as PersistEntity;
            }
            
            return null;
        }

        /// <summary>
        /// Returns each matching entity once, using a dictionary as a set. The order follows the
        /// dictionary's enumeration and is not specified.
        /// </summary>
        public List<PersistEntity> GetList(Type objectType)
        {
            Dictionary<PersistEntity, bool> result = new Dictionary<PersistEntity, bool>();

            //typesObject
            if (IsContentModelType(objectType))
            {
                List<PersistEntity> values;
                if (_typeObjects.TryGetValue(objectType, out values))
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (!result.ContainsKey(values[i]))
                        {
                            result.Add(values[i], true);
                        }
                    }
                }

                foreach (KeyValuePair<Type, List<PersistEntity>> pair in _typeObjects)
                {
                    if (pair.Key != objectType && pair.Key.IsSubclassOf(objectType))
                    {
                        foreach (PersistEntity entity in pair.Value)
                        {
                            if (!result.ContainsKey(entity))
                            {
                                result.Add(entity, true);
                            }
                        }
                    }
                }
            }
            else
            {
                //objectType member of gameObjects
                foreach (GCHandle handle in  _gameObjects.Values)
                {
                    if (handle.Target != null)
                    {
                        PersistEntity entity = handle.Target as PersistEntity;
                        if (entity != null)
                        {
                            if (entity.GetType() == objectType || entity.GetType().IsSubclassOf(objectType))
                            {
                                if (!result.ContainsKey(entity))
                                {
                                    result.Add(entity, true);
                                }
                            }
                        }
                    }
                }

            }


            return new List<PersistEntity>(result.Keys);
        }

        private bool IsContentModelType(Type objectType)
        {
            // The content model is the namespace ContentModel, which shares the GameLogic
            // assembly with the game's own types.
            return objectType.Namespace == typeof(PersistEntity).Namespace;
        }

        public List<PersistEntity> GetList(Type objectType, Filter filter)
        {
            if(filter == null)
            {
                // A null filter means no filtering at all.
                return this.GetList(objectType, (FilterCollectionDelegate)null);
            }
            // The declarative Filter is evaluated for each entity by reflection through
            // DefaultReflectionFilter.
            DefaultReflectionFilter reflectionFilter = new DefaultReflectionFilter(filter);
            
            return this.GetList(objectType, new FilterCollectionDelegate(reflectionFilter.Filter));
        }

        public List<PersistEntity> GetList(Type objectType, FilterCollectionDelegate filterFunction)
        {
            List<PersistEntity> result = new List<PersistEntity>();
            foreach (PersistEntity entity in this.GetList(objectType))
            {
                if (filterFunction == null)
                {
                    result.Add(entity);
                }
                else if (filterFunction(entity))
                {
                    result.Add(entity);
                }
            }

            return result;
        }

        public List<T> GetList<T>(FilterCollectionDelegate filterFunction) where T : PersistEntity
        {
            List<T> result = new List<T>();
            
            foreach (PersistEntity entity in this.GetList(typeof(T), filterFunction))
            {
                // The cast holds because GetList only returns entities of typeof(T) or its
                // subclasses.
                T obj = (T)entity;
                result.Add(obj);
            }

            return result;
        }

        public T FindObject<T>(FilterCollectionDelegate filterFunction) where T: PersistEntity
        {
            // Returns the first entity the filter accepts, or the first entity at all when the
            // filter is null. Returns null when none exists.
            foreach(T entity in this.GetList(typeof(T)))
            {
                if (filterFunction != null)
                {
                    if (filterFunction(entity))
                    {
                        return entity;
                    }
                }
                else
                {
                    return entity;
                }
            }

            return default(T);
        }

        public long GetNextId()
        {
            // Interlocked gives concurrent callers distinct ids.
            return Interlocked.Decrement(ref _idSequence);
        }

        /// <summary>
        /// Picks one random element from an IList or another ICollection, and returns a lone
        /// PersistEntity as itself. Returns null for an empty collection, any other input, or an
        /// element that is not a PersistEntity.
        /// </summary>
        public static PersistEntity GetRandomObject(object possibleCollection)
        {
            if(possibleCollection is IList)
            {
                int count = ((IList)possibleCollection).Count;
                if (count == 0)
                {
                    return null;
                }
                return ((IList)possibleCollection)[RandomGenerator.Next(0,count)] as PersistEntity;            
            }
            else if(possibleCollection is ICollection)
            {
                int count = ((ICollection)possibleCollection).Count;
                
                if (count == 0)
                {
                    return null;
                }
                
                IEnumerator enumerator = ((ICollection)possibleCollection).GetEnumerator();
                // The enumerator is advanced index + 1 times to land on the chosen element. For
                // example, index 1 in a three-element set needs two MoveNext calls and yields the
                // second element.
                enumerator.Reset();

                int index = RandomGenerator.Next(0, count);
                for(int i=0;i<=index;i++)
                {
                    enumerator.MoveNext();
                }

                return enumerator.Current as PersistEntity;
            }
            else if(possibleCollection is PersistEntity)
            {
                return possibleCollection as PersistEntity;
            }

            return null;
        }

        /// <summary>
        /// Keeps only the PersistEntity items, then removes random ones until at most count remain.
        /// With 5 entities and count 2, three are dropped, and the survivors keep their original
        /// order.
        /// </summary>
        public static List<PersistEntity> GetRandomObjects(object possibleCollection, int count)
        {
            List<PersistEntity> result = new List<PersistEntity>();

            if (possibleCollection is IEnumerable)
            {
                foreach (object item in ((IEnumerable)possibleCollection))
                {
                    if (item is PersistEntity)
                    {
                        result.Add((PersistEntity)item);
                    }
                }

                while (result.Count > count)
                {
                    result.RemoveAt(RandomGenerator.Next(0, result.Count));
                }

            }
            else if (possibleCollection is PersistEntity)
            {
                result.Add((PersistEntity)possibleCollection);
            }

            return result;
        }

        /// <summary>
        /// Like GetRandomObjects, but keeps items of any type. A non-enumerable argument, null
        /// included, comes back as a one-element list.
        /// </summary>
        public static IEnumerable GetRandomNonPersistObjects(object possibleCollection, int count)
        {
            List<object> result = new List<object>();

            if (possibleCollection is IEnumerable)
            {
                foreach (object item in ((IEnumerable)possibleCollection))
                {
                    result.Add(item);
                }

                while (result.Count > count)
                {
                    result.RemoveAt(RandomGenerator.Next(0, result.Count));
                }

            }
            else
            {
                result.Add(possibleCollection);
            }

            return result;
        }
        
        public T CreateObject<T>() where T : PersistEntity
        {          
            // Instances come from PersistEntityTypesGameHelper and are not registered.
            // CreateAndSaveObject or SaveObject must follow before queries and GetObject can see
            // them.
            T result = PersistEntityTypesGameHelper.Instance.GetObject<T>();

            InitPersistEntity<T>(result);

            return result;
        }

        public T CreateAndSaveObject<T>() where T : PersistEntity
        {
            T result = CreateObject<T>();
            
            SaveObject(result);
            
            return result;
        }

        public void SaveObject(PersistEntity entity)
        {
            // Walks from the runtime type up to, but not including, PersistEntity. Only the first
            // step, the runtime type, files the entity into a type list or the weak registry.
            // Every content-model ancestor stores it again in _objects under the same Guid. An
            // entity of exactly PersistEntity is not stored at all.
            Type objectType = entity.GetType();

            bool saveToTypes = true;
            while (objectType != typeof(PersistEntity))
            {
                SaveObject(entity, objectType, saveToTypes);
                objectType = objectType.BaseType;
                saveToTypes = false;
            }
        }

        public void RemoveObject(PersistEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Removes the entity from _objects and from every type list, but leaves any weak
            // handle in _gameObjects untouched.
            _objects.Remove(entity.Guid);
            
            foreach (KeyValuePair<Type, List<PersistEntity>> objects in _typeObjects)
            {
                objects.Value.Remove(entity);
            }
        }

        public void DestroyObject(PersistEntity entity)
        {
            if (entity == null)
            {
                return;
            }
            // Only flags the entity; it stays registered and visible to queries.
            entity.IsDestroyed = true;
        }

        private void InitPersistEntity<T>(T result) where T : PersistEntity
        {
            // Ids come from the shared descending sequence, and the type id comes from the same
            // helper that created the instance.
            result.Id = GetNextId();
            result.Guid = Guid.NewGuid();
            result.ObjectTypeId = PersistEntityTypesGameHelper.Instance.GetObjectTypeId<T>();
        }

        private void SaveObject(PersistEntity entity, Type collectionType, bool saveToTypes)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (IsContentModelType(collectionType))
            {
                if (saveToTypes)
                {
                    List<PersistEntity> entities;
                    if (!_typeObjects.ContainsKey(collectionType))
                    {
                        entities = new List<PersistEntity>();
                        _typeObjects[collectionType] = entities;
                    }
                    else
                    {
                        entities = _typeObjects[collectionType];
                    }

                    if (!entities.Contains(entity))
                    {
                        entities.Add(entity);
                    }
                }
                _objects[entity.Guid] = entity;
            }
            else
            {
                if (saveToTypes)
                {
                    // A weak handle keeps the entity collectible. Saving the same Guid again
                    // replaces the stored handle.
                    GCHandle handle = GCHandle.Alloc(entity, GCHandleType.Weak);
                    lock (((ICollection)_gameObjects).SyncRoot)
                    {
                        _gameObjects[entity.Guid] = handle;
                    }
                }
            }
        }


        public void ReduceMemory()
        {
           // Dead handles must be freed explicitly because a GCHandle is not released by the
           // garbage collector. Live ones are carried into a new dictionary that replaces the old
           // one.
           Dictionary<Guid, GCHandle> objsToSave = new Dictionary<Guid, GCHandle>();
            foreach(KeyValuePair<Guid, GCHandle> gcHUnit in _gameObjects)
            {
                GCHandle gc = gcHUnit.Value;
                if (gc.Target != null)
                {
                    objsToSave[gcHUnit.Key] = gcHUnit.Value;
                }
                else
                    gcHUnit.Value.Free();
            }

            _gameObjects = objsToSave;
        }

        [Serializable]
        private class DefaultReflectionFilter
        {
            private readonly Filter _filter;

            public DefaultReflectionFilter(Filter filter)
            {
                _filter = filter;
            }

            /// <summary>
            /// An absent filter, or one with no conditions, accepts everything. And needs every
            /// condition to hold, Or needs at least one, and any other operation accepts the
            /// entity.
            /// </summary>
            public bool Filter(PersistEntity entity)
            {
                if(_filter == null)
                {
                    return true;
                }

                if (_filter.Conditions.Count > 0)
                {
                    if (_filter.Operation == FilterOperation.And)
                    {
                        foreach(Condition condition in _filter.Conditions)
                        {
                            if (!IsValidObjectCondition(condition, entity))
                            {
                                return false;
                            }
                        }
                    }
                    else if(_filter.Operation == FilterOperation.Or)
                    {
                        foreach (Condition condition in _filter.Conditions)
                        {
                            if (IsValidObjectCondition(condition, entity))
                            {
                                return true;
                            }
                        }
                        
                        return false;
                    }
                    
                }
                
                return true;
            }

            private bool IsValidObjectCondition(Condition condition, PersistEntity entity)
            {
                // The entity's value is read by property name, and every comparison puts
                // condition.Value on the left.
                object entityValue = ReflectionHelper.GetValue(entity, condition.PropertyName);

                switch (condition.Operation)
                {
                    case ConditionOperation.Equal:
                        if (condition.Value != null)
                        {
                            return condition.Value.Equals(entityValue);
                        }
                        else
                        {
                            // Equality against null is refused here; IsNull and IsNotNull cover
                            // that case.
                            throw new InvalidOperationException("For filtering by null use condition IsNull.");
                        }
                    case ConditionOperation.Greate:
                        if (condition.Value is IComparable)
                        {
                            // Greate means the entity value exceeds the condition value. With
                            // Value 5 and entity value 7, 5.CompareTo(7) is negative, so the
                            // entity passes.
                            return ((IComparable)condition.Value).CompareTo(entityValue) < 0;
                        }
                        else
                        {
                            throw new InvalidOperationException("For greate filtering by use comparable object.");
                        }
                    case ConditionOperation.GreateOrEqual:
                        if (condition.Value is IComparable)
                        {
                            return ((IComparable)condition.Value).CompareTo(entityValue) <= 0;
                        }
                        else
                        {
                            throw new InvalidOperationException("For greate filtering by use comparable object.");
                        }
                    case ConditionOperation.IsNotNull:
                        return entityValue != null;
                    case ConditionOperation.IsNull:
                        return entityValue == null;
                    case ConditionOperation.Less:
                        if (condition.Value is IComparable)
                        {
                            // Less and LessOrEqual mirror this. With Value 5 and entity value 3,
                            // CompareTo is positive, so the entity passes Less.
                            return ((IComparable)condition.Value).CompareTo(entityValue) > 0;
                        }
                        else
                        {
                            throw new InvalidOperationException("For greate filtering by use comparable object.");
                        }
                    case ConditionOperation.LessOrEqual:
                        if (condition.Value is IComparable)
                        {
                            return ((IComparable)condition.Value).CompareTo(entityValue) >= 0;
                        }
                        else
                        {
                            throw new InvalidOperationException("For greate filtering by use comparable object.");
                        }
                    case ConditionOperation.NotEqual:
                        if(condition.Value != null)
                        {
                            return !condition.Value.Equals(entityValue);
                        }
                        else
                        {
                            throw new InvalidOperationException("For filtering by null use condition IsNull.");
                        }
                    default:
                        // An operation not listed here rejects the entity.
                        return false;
                }
            }
        }
    }
}
