/*
 * Reads one entity's constraint rules from an XML element. These are the ContentModel type named
 * by the type attribute, a default constraint type, and one Constraint per descendant constraint
 * element, keyed by its effect type. Parsing errors are written to the console instead of being
 * thrown, so a bad element leaves a partly filled object.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ContentModel;

namespace Telmero.Resolving.Constraints
{
    public class EntityConstraint
    {
        private Type _entityType;
        /// <summary>
        /// Any stays in effect when default_constraint_type is missing or fails to parse.
        /// </summary>
        private ConstraintType _randomConstraintType = ConstraintType.Any;
        private Dictionary<EffectType, Constraint> _constraints = new Dictionary<EffectType, Constraint>();

        public EntityConstraint(XElement xElement)
        {
            try
            {
                Initialize(xElement);
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public Type EntityType
        {
            get { return _entityType; }
        }

        public ConstraintType RandomConstraintType
        {
            get { return _randomConstraintType; }
        }

        public Constraint GetConstraint(EffectType type)
        {
            Constraint constraint;
            // Returns null for an effect type that had no constraint element.
            if(!_constraints.TryGetValue(type, out constraint))
            {
                return null;
            }
            return constraint;
        }


        #region Help methods

        private void Initialize(XElement xElement)
        {
            // Type.GetType returns null when the named type does not exist in ContentModel, which
            // is part of this assembly.
            _entityType = Type.GetType(String.Format("ContentModel.{0}", xElement.Attribute("type").Value));
            // Enum.Parse matches case-sensitively and throws on an unknown name. A missing
            // attribute throws NullReferenceException. Either exception ends Initialize early and
            // is caught in the constructor.
            _randomConstraintType = ParseConstraintType(xElement.Attribute("default_constraint_type").Value);
            
            Constraint constraint;
            foreach(XElement xConstraint in xElement.Descendants("constraint"))
            {
                constraint = new Constraint(this, xConstraint);
                // A later constraint with the same effect type replaces an earlier one.
                _constraints[constraint.EffectType] = constraint;
            }

        }

        private ConstraintType ParseConstraintType(string constraintValue)
        {
            return (ConstraintType) Enum.Parse(typeof(ConstraintType),constraintValue);
        }

        #endregion
    }
}
