/*
 * Builds one constraint from an XML element: effect type, constraint type, an optional override
 * for non-first selection nodes (which can be limited to one tree), and an optional restriction
 * found by id. GetConstraintType then chooses the type that applies to a given selection node.
 */
using System;
using System.Xml.Linq;
using ContentModel;
using Storage;

namespace Telmero.Resolving.Constraints
{
    public class Constraint
    {
        private EntityConstraint _entityConstraint;
        private EffectType _effectType;
        private ConstraintType _constraintType;
        private ConstraintType _randomConstraintTypeOverride;
        private Restriction _restriction;
        /// <summary>
        /// An empty value means the override applies in every tree.
        /// </summary>
        private string _overridedTree = string.Empty;

        public Constraint(EntityConstraint entityConstraint, XElement xElement)
        {
            _entityConstraint = entityConstraint;
            // Parsing errors are printed to the console and swallowed. These include a missing
            // required attribute, an unknown enum name and a non-numeric restriction id. Fields
            // parsed before the error keep their values; the rest keep their defaults.
            try
            {
                Initialize(xElement);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public EffectType EffectType
        {
            get { return _effectType; }
        }
        
        public Restriction Restriction
        {
            get { return _restriction; }
        }

        /// <summary>
        /// First nodes always use the main type. Other nodes use the override when IsOverride
        /// allows it, and otherwise the entity constraint's random type.
        /// </summary>
        public ConstraintType GetConstraintType(SelectionNode selectionNode)
        {
            if (selectionNode.NodeType == SelectionNodeType.First)
                return _constraintType;

            if (IsOverride(selectionNode))
                return _randomConstraintTypeOverride;

            return _entityConstraint.RandomConstraintType;
        }

        private bool IsOverride(SelectionNode selectionNode)
        {
            // RandomOrNothing acts as the marker for "no override".
            if (_randomConstraintTypeOverride == ConstraintType.RandomOrNothing)
                return false;
            // Example: with override_in_tree="A", a node in tree "B" returns false and falls back
            // to the entity default.
            if(_overridedTree != string.Empty && selectionNode.SelectionTree.Key != _overridedTree)
                return false;

            return true;
        }


        private void Initialize(XElement xElement)
        {
            _effectType = ParseEffectType(xElement.Attribute("effect_type").Value);
            _constraintType = ParseConstraintType(xElement.Attribute("constraint_type").Value);

            if (xElement.Attribute("override_default_constraint_type") != null)
            {
                _randomConstraintTypeOverride = ParseConstraintType(xElement.Attribute("override_default_constraint_type").Value);
            }

            if (xElement.Attribute("override_in_tree") != null)
            {
                _overridedTree = xElement.Attribute("override_in_tree").Value;
            }

            if (xElement.Attribute("restriction-id") != null)
            {
                _restriction = ConstraintManager.GetRestriction(int.Parse(xElement.Attribute("restriction-id").Value));
            }
        }

        private ConstraintType ParseConstraintType(string value)
        {
            return (ConstraintType)Enum.Parse(typeof(ConstraintType),value);
        }

        private EffectType ParseEffectType(string value)
        {
            return (EffectType)Enum.Parse(typeof(EffectType), value);
        }
    }
}
