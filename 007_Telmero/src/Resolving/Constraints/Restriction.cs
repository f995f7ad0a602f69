/*
 * A restriction read from XML filters a list of candidate entities. Each RestrictionValue names a
 * property, a value and an Equals or NotEquals test, and an entity is kept only if it passes every
 * value. Property values are read by reflection and compared as strings. One value of the form
 * SkillType NotEquals Bond switches every NotEquals test to a special rule based on the resolving
 * state and the skill's parent. Constructor errors are logged, which leaves the instance partly
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Telmero.Resolving.Strategy;
using Common;
using Common.Logger;
using ContentModel;

namespace Telmero.Resolving.Constraints
{
    public class Restriction
    {
        private int _id;
        private Type _entityType;
        private List<RestrictionValue> _values = new List<RestrictionValue>();

        public Restriction(XElement xElement)
        {
            try
            {
                Initialize(xElement);
            }
            catch (Exception ex)
            {
                Logger.Append(ex);
            }
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public Type EntityType
        {
            get { return _entityType; }
            set { _entityType = value; }
        }

        public List<RestrictionValue> Values
        {
            get { return _values; }
            set { _values = value; }
        }

        private void Initialize(XElement xElement)
        {
            // The type name is resolved within the ContentModel namespace of this assembly; an
            // unknown name gives null, so Apply then filters nothing.
            _entityType = Type.GetType(string.Format("ContentModel.{0}", xElement.Attribute("type").Value));
            // int.Parse throws on a missing or non-numeric id; the constructor logs the error,
            // leaving Id at 0 and no values read.
            _id = int.Parse(xElement.Attribute("id").Value);
           
            foreach (var element in xElement.Descendants("value"))
            {
                var value = new RestrictionValue(this, element);
                _values.Add(value);
            }
        }

        public List<PersistEntity> Apply(List<PersistEntity> entities, ResolveProcessingState processingState)
        {
            // Only the first entity's exact runtime type is checked. A list is filtered only when
            // that type equals _entityType; subclasses and empty lists pass through unchanged.
            if (entities.Count == 0 || entities[0].GetType() != _entityType)
            {
                return entities;
            }

            return entities.Where(p => CheckEntity(p, processingState) != null).ToList();
        }

        private PersistEntity CheckEntity(PersistEntity entity, ResolveProcessingState processingState)
        {
            if (_values.Count == 0)
            {
                return entity;
            }

            // This is true when any value is SkillType NotEquals Bond. In that case every
            // NotEquals value, not just that one, uses the Bond rule below instead of the string
            // comparison.
            bool isBondSpecial = _values.Where(p => p.PropertyName == "SkillType" && p.PropertyValue == "Bond" &&
                                                    p.LogicalType == LogicalTypeEnum.NotEquals).Count() > 0;
            foreach (RestrictionValue value in _values)
            {
                // The property value is compared as a string; an enum such as SkillType reads as
                // its name, for example "Bond", which is what PropertyValue holds.
                var val = ReflectionHelper.GetValue(entity, value.PropertyName).ToString();
                switch (value.LogicalType)
                {
                        case LogicalTypeEnum.Equals:
                        if (val != value.PropertyValue)
                        {
                            return null;
                        }
                        break;
                        
                        case LogicalTypeEnum.NotEquals:
                        if (isBondSpecial)
                        {
                            // The entity is rejected only when a processing state is given, its
                            // Secondary section is not a Familiar, and the entity, cast to Skill,
                            // has a parent of SkillType Bond; otherwise the entity passes this
                            // value.
                            if (processingState != null &&
                                !(processingState.Sections[ResolveSection.Secondary] is Familiar) &&
                                ((Skill) entity).Parent.SkillType == SkillType.Bond)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            if (val == value.PropertyValue)
                            {
                                return null;
                            }
                        }
                        break;
                }
            }

            return entity;
        }
    }
}
