/*
 * Constraint executors narrow a list of candidate entities for a selection node.
 * OriginatorConstraintExecutor looks up the constraint for its effect type and picks a constraint
 * type from it, or a random type from the entity constraint when none exists. It then filters the
 * list by relationship, vendetta rivals, full information, ownership or combat opponent, and in
 * most cases applies the constraint's restriction to what remains. The ownership and combat
 * filters return empty in the base; CharacterConstraintExecutor overrides them to supply the
 * combat opponent, and SpellConstraintExecutor to supply owned and known spells.
 * NullConstraintExecutor hands the list back unchanged.
 */
using System.Collections.Generic;
using Telmero.Vendetta;
using Telmero.Storage;
using System.Linq;
using ContentModel;
using Storage;

using Telmero.Resolving.Strategy;
using Telmero.Objects;
using Telmero.Statistic;

namespace Telmero.Resolving.Constraints
{
    /// <summary>
    /// base class for all constraint executors
    /// </summary>
    public abstract class ConstraintExecutor : IConstraintExecutor
    {
        /// <summary>
        /// One shared instance returned from every empty path, so empty results from different
        /// calls are the same list object.
        /// </summary>
        protected static List<PersistEntity> EmptyList = new List<PersistEntity>();

        /// <summary>
        /// May be null, since the four-argument subclass constructors pass null; it is handed on to
        /// Restriction.Apply.
        /// </summary>
        protected ResolveProcessingState _processingState;

        protected ConstraintExecutor(SelectionNode selectionNode) : this(selectionNode, null)
        {
        }

        protected ConstraintExecutor(SelectionNode selectionNode, ResolveProcessingState processingState)
        {
            _selectionNode = selectionNode;
            _processingState = processingState;
        }

        // Apply constraints
        public abstract List<PersistEntity> ApplyConstraint(List<PersistEntity> entityList);
        protected SelectionNode _selectionNode;
    }

    /// <summary>
    /// base class for originator constraints executors
    /// </summary>
    public class OriginatorConstraintExecutor : ConstraintExecutor
    {
        protected Character _originator;
        protected EntityConstraint _constraint;
        protected EffectType _effectType;

        public OriginatorConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode) : this(originator, constraint, effectType, selectionNode, null)
        {
        }

        public OriginatorConstraintExecutor(Character originator, EntityConstraint constraint, EffectType effectType, SelectionNode selectionNode, ResolveProcessingState processingState)
            : base(selectionNode, processingState)
        {
            _originator = originator;
            _constraint = constraint;
            _effectType = effectType;
        }

        public override List<PersistEntity> ApplyConstraint(List<PersistEntity> entityList)
        {
            Constraint constraint = GetConstraint();

            // Without a constraint, a Restriction node selects nothing; other node types continue
            // with the random constraint type.
            if (constraint == null && _selectionNode.NodeType == SelectionNodeType.Restriction)
            {
                return EmptyList;
            }

            // Default used when no constraint exists for this effect type; a found constraint
            // replaces it with the type it gives for this selection node.
            ConstraintType constraintType = _constraint.RandomConstraintType;
            if (constraint != null)
            {
                constraintType = constraint.GetConstraintType(_selectionNode);
            }

            switch (constraintType)
            {
                case ConstraintType.Any:
                    return ApplyRestriction(constraint, entityList);
                case ConstraintType.AnyPositive:
                    return ApplyRestriction(constraint, AnyPositive(entityList));
                case ConstraintType.AnyRival:
                    return ApplyRestriction(constraint, RivalEntities(entityList));
                case ConstraintType.Informed:
                    return ApplyRestriction(constraint, InformedEntities(entityList));
                case ConstraintType.Owned:
                    return ApplyRestriction(constraint, OwnedEntities(entityList));
                case ConstraintType.OwnedInformed:
                    return ApplyRestriction(constraint, OwnedInformedEntities(entityList));
                case ConstraintType.AnyCombat:
                    // In combat, AnyCombat and InformedCombat return the combat entities without
                    // the restriction; outside combat they fall back to the restricted full or
                    // informed list.
                    return Repository.Game.CombatSystem.IsCombat ? CombatEntities(entityList) : ApplyRestriction(constraint, entityList);
                case ConstraintType.InformedCombat:
                    return Repository.Game.CombatSystem.IsCombat ? CombatEntities(entityList) : ApplyRestriction(constraint, InformedEntities(entityList));
                case ConstraintType.OwnedCombat:
                    // OwnedCombat applies the restriction in both cases: to combat entities during
                    // combat and to owned entities otherwise.
                    return Repository.Game.CombatSystem.IsCombat ? ApplyRestriction(constraint, CombatEntities(entityList)) : ApplyRestriction(constraint, OwnedEntities(entityList));
                default:
                    // Unhandled constraint types select nothing.
                    return EmptyList;
            }
        }

        /// <summary>
        /// The base versions of these three filters select nothing; subclasses override the ones
        /// their entity kind supports.
        /// </summary>
        protected virtual List<PersistEntity> CombatEntities(List<PersistEntity> entityList)
        {
            return EmptyList;
        }

        protected virtual List<PersistEntity> OwnedEntities(List<PersistEntity> entityList)
        {
            return EmptyList;
        }

        protected virtual List<PersistEntity> OwnedInformedEntities(List<PersistEntity> entityList)
        {
            return EmptyList;
        }

        #region Auxilary Methods

        private List<PersistEntity> AnyPositive(IEnumerable<PersistEntity> entityList)
        {
            List<PersistEntity> list = new List<PersistEntity>();
            foreach (PersistEntity entity in entityList)
            {
                // A single non-Actor entity empties the whole result instead of being skipped, so
                // [ally, sword] gives an empty list.
                if (!(entity is Actor))
                {
                    return EmptyList;
                }
                // Keeps actors whose relationship level with the originator is above 0: with
                // levels 3 and -1 only the first stays, and a level of 0 is dropped.
                if (Repository.Game.RelationshipSystem.GetRelationshipLevel(_originator, (Actor)entity) > 0)
                {
                    list.Add(entity);
                }
            }
            return list;
        }

        private List<PersistEntity> RivalEntities(IEnumerable<PersistEntity> entityList)
        {
            // Rivals from the originator's vendetta entries; the Select is deferred and runs again
            // for each candidate checked below.
            IEnumerable<Character> rivals = Repository.Game.VendettaSystem.GetVendettaList(_originator).Select(p => p.Rival);

            List<PersistEntity> list = new List<PersistEntity>();

            foreach (PersistEntity persistEntity in entityList)
            {
                // Membership uses == against each rival, and the input order is kept.
                if (rivals.Where(p => p == persistEntity).FirstOrDefault() != null)
                {
                    list.Add(persistEntity);
                }
            }
            return list;
        }

        protected List<PersistEntity> InformedEntities(List<PersistEntity> entityList)
        {
            List<PersistEntity> list = new List<PersistEntity>();
            foreach (PersistEntity entity in entityList)
            {
                // Only Full information counts; any lower level drops the entity.
                if (Repository.Game.InformationSystem.GetInformationLevel(_originator, entity) == InformationLevel.Full)
                {
                    list.Add(entity);
                }
            }
            return list;
        }

        #endregion Auxilary Methods

        #region Mehtods

        protected Constraint GetConstraint()
        {
            return _constraint.GetConstraint(_effectType);
        }

        /// <summary>
        ///     Apply restriction of <paramref name="constraint"/> if available.
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="entities"></param>
        /// <returns><see cref="Constraint.Restriction"/> from given <paramref name="constraint"/> or passed
        /// <paramref name="entities"/> if constraint is null or constraintn doesn't have restriction.</returns>
        /// <remarks>See <seealso cref="Restriction.Apply"/> for more details.</remarks>
        protected List<PersistEntity> ApplyRestriction(Constraint constraint, List<PersistEntity> entities)
        {
            if (constraint == null || constraint.Restriction == null)
            {
                return entities;
            }

            return constraint.Restriction.Apply(entities, _processingState);
        }

        #endregion Methods
    }

    /// <summary>
    /// base class for owner constraint executors
    /// </summary>
    public abstract class OwnedTypeConstraintExecutor : OriginatorConstraintExecutor
    {
        /// <summary>
        /// Chains to the four-argument base constructor, so executors of this kind run with a null
        /// processing state.
        /// </summary>
        protected OwnedTypeConstraintExecutor(Character originator, EntityConstraint constraint,
                                              EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }
    }

    public class CharacterConstraintExecutor : OriginatorConstraintExecutor
    {
        public CharacterConstraintExecutor(Character originator, EntityConstraint constraint,
                                           EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        #region Methods

        protected override List<PersistEntity> CombatEntities(List<PersistEntity> entityList)
        {
            // Reached from ApplyConstraint only while IsCombat is true; it ignores the candidate
            // list and returns the current opponent alone when that opponent is a Character,
            // otherwise empty.
            Actor opponent = Repository.Game.CombatSystem.CurrentCombat.GetOpponent(_originator);
            if (opponent is Character)
            {
                return new List<PersistEntity>() { opponent };
            }
            return EmptyList;
        }

        #endregion Methods
    }
    /// <summary>
    /// constraint executor for Spell
    /// </summary>
    public class SpellConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public SpellConstraintExecutor(Character originator, EntityConstraint constraint,
                                       EffectType effectType, SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        {
        }

        #region Methods

        protected override List<PersistEntity> OwnedEntities(List<PersistEntity> entityList)
        {
            // Spells held under the originator's Spells statistic; if none are held, nothing
            // counts as owned.
            List<PersistEntity> persistentList = Repository.Game.CharacterSystem.GetValues(_originator, StatisticKey.Spells);
            if (persistentList == null || persistentList.Count == 0)
            {
                return EmptyList;
            }

            // Intersect keeps the candidate order and drops duplicates.
            return entityList.Intersect(persistentList).ToList();
        }

        protected override List<PersistEntity> OwnedInformedEntities(List<PersistEntity> entityList)
        {
            // Owned-informed spells are the union of the Spells statistic and the spells the
            // originator has Full information on; candidates outside that union are dropped.
            IEnumerable<Spell> spellList = Repository.Game.InformationSystem.GetFullInformationLevelEntities<Spell>(_originator);
            List<PersistEntity> persistentList = Repository.Game.CharacterSystem.GetValues(_originator, StatisticKey.Spells);

            IEnumerable<Spell> knownSpells = persistentList.OfType<Spell>();

            IEnumerable<Spell> resSpellList = knownSpells.Union(spellList);            

            return entityList.Intersect(resSpellList.OfType<PersistEntity>()).ToList();
        }

        #endregion Methods
    }
    /// <summary>
    /// Constraint executor which doesn't use contraints
    /// </summary>
    public class NullConstraintExecutor : ConstraintExecutor
    {
        /// <summary>
        /// No selection node or processing state is passed, since nothing is filtered.
        /// </summary>
        public NullConstraintExecutor() : base(null) { }

        public override List<PersistEntity> ApplyConstraint(List<PersistEntity> entityList)
        {
            // Returns the same list instance it was given.
            return entityList;
        }
    }
}
