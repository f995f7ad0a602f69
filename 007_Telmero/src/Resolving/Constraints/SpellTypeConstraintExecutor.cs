/*
 * Narrows a list of candidate spell types to the types held by at least one spell the originator
 * either knows through the Spells statistic or has full information about.
 */
using System.Collections.Generic;
using System.Linq;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Resolving.Constraints
{
    public class SpellTypeConstraintExecutor : OwnedTypeConstraintExecutor
    {
        public SpellTypeConstraintExecutor(ContentModel.Character originator, EntityConstraint constraint, EffectType effectType, global::Storage.SelectionNode selectionNode)
            : base(originator, constraint, effectType, selectionNode)
        { }

        protected override List<PersistEntity> OwnedInformedEntities(List<PersistEntity> entityList)
        {
            IEnumerable<Spell> informedSpells = Repository.Game.InformationSystem.GetFullInformationLevelEntities<Spell>(_originator);
            IEnumerable<Spell> knownSpells = Repository.Game.CharacterSystem.GetValues(_originator, global::Telmero.Statistic.StatisticKey.Spells).OfType<Spell>();
            IEnumerable<Spell> allSpells = knownSpells.Union(informedSpells);

            // Intersect keeps entityList's order and drops duplicates. For spells with types
            // [Fire, Water] and [Fire] and candidates [Water, Earth, Fire], the result is [Water,
            // Fire].
            List<PersistEntity> allSpellTypes = entityList.Intersect(allSpells.SelectMany(p => p.Types).Distinct().OfType<PersistEntity>()).ToList();
            return allSpellTypes;
        }
    }
}
