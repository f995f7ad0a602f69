/*
 * Handles favors a character can ask of an instructor, depending on their relationship level.
 * Three FavorWay objects are created and saved in Initialize and written to the stream, and their
 * display names are set again on load. ExecuteFavor sends reprimand and duel-cancel requests to
 * private handlers. ObtainRewards picks a random effect from the instructor's favor table column
 * that matches the level. Each successful favor sets the initiator's relationship with the
 * instructor back to 0. The AI helpers choose a way and a target from vendetta and
 * prosecution-chance values, and the player helpers store the way and target on a FavorEffectEx
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Telmero.Favor;
using Telmero.Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    [Serializable]
    public class FavorSystem : BaseSystem
    {
        public FavorWay ObtainRewardsWay;
        public FavorWay CancelDuelWay;
        public FavorWay InflictReprimandWay;
        
        public override void Initialize()
        {
            base.Initialize();
            // Each way object is created through RootDB and saved before its display name is set.
            ObtainRewardsWay = Repository.Game.RootDB.CreateAndSaveObject<FavorWay>();
            ObtainRewardsWay.DisplayName = "Favor";
            CancelDuelWay = Repository.Game.RootDB.CreateAndSaveObject<FavorWay>();
            CancelDuelWay.DisplayName = "Cancel Duel";
            InflictReprimandWay = Repository.Game.RootDB.CreateAndSaveObject<FavorWay>();
            InflictReprimandWay.DisplayName = "Reprimand";
        }


        #region AI

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The three ways are written in a fixed order, and LoadFromStream reads them back in
            // that same order.
            PersistEntitySerializer.WritePersistEntity(ObtainRewardsWay, stream);
            PersistEntitySerializer.WritePersistEntity(CancelDuelWay, stream);
            PersistEntitySerializer.WritePersistEntity(InflictReprimandWay, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            ObtainRewardsWay = PersistEntitySerializer.ReadPersistEntity<FavorWay>(stream);
            // Display names are assigned again after each read, with the same strings Initialize
            // uses.
            ObtainRewardsWay.DisplayName = "Favor";
            CancelDuelWay = PersistEntitySerializer.ReadPersistEntity<FavorWay>(stream);
            CancelDuelWay.DisplayName = "Cancel Duel";
            InflictReprimandWay = PersistEntitySerializer.ReadPersistEntity<FavorWay>(stream);
            InflictReprimandWay.DisplayName = "Reprimand";
        }

        public SystemExecutionResult ExecuteFavor(Character initiator, Instructor instructor, FavorWay way, Character target)
        {
            // Comparison is against the static FavorWay values; any other way, including
            // ObtainRewards or CancelDuel from a non-Player, returns DefaultFailure.
            if (way == FavorWay.InflictReprimand)
                return InflictReprimand(initiator, instructor, target);
            if (way == FavorWay.CancelDuel && initiator is Player)
                return CancelDuel(initiator, instructor);
            return SystemExecutionResult.DefaultFailure;
        }

        public Effect ObtainRewards(Actor initiator, Instructor instructor)
        {
            // Uses the current relationship level between initiator and instructor as the level
            // for the table lookup.
            return ObtainRewards(initiator, instructor, Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, instructor));
        }

        private Effect ObtainRewards(Actor initiator, Instructor instructor, int level)
        {
            if (initiator == null || instructor == null)
                return null;
            // Levels above 10 are capped, so a level of 14 uses the column whose Magnitude is 10;
            // levels below that are used as they are.
            if (level > 10)
                level = 10;
            if (instructor.FavorTable != null)
            {
                // Column lookup needs an exact Magnitude match; if no column matches, or the
                // matching column has no effects, the result is null.
                ReferenceColumn column = instructor.FavorTable.Columns.FirstOrDefault(t => t.Magnitude == level);
                if (column != null && column.Effects.Count > 0)
                {
                    Effect effect = column.Effects[RandomGenerator.Next(column.Effects.Count)];
                    if (effect != null)
                    {
                        // The relationship is reset only when an effect is actually chosen; the
                        // effect is returned to the caller and not applied here.
                        Repository.Game.RelationshipSystem.SetRelationshipLevel(initiator, instructor, 0);
                        return effect;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Player

        public void SetWayForPlayer(Wrappers.EffectEx effectEx, FavorWay way)
        {
            Wrappers.FavorEffectEx favor = effectEx as Wrappers.FavorEffectEx;
            if (favor == null)
                return;
            favor.Way = way;
            // Changing the way clears any stored target, so a target chosen for a previous way is
            // not kept.
            favor.Target = null;
        }

        /// <summary>
        /// Example: rivals at levels 3 and -2 give minLevel -2 and a chance of 2; a
        /// ProsecutionChance of 4 makes it 6; magnitude 1 brings it to 5; times 10 gives 50, which
        /// is then rolled.
        /// </summary>
        public FavorWay GetWayForAI(Character initiator, int magnitude)
        {
            int reprimandChance = 0;
            if (Repository.Game.VendettaSystem.IsCharacterInVendetta(initiator))
            {
                // int.MaxValue is only a seed. Being in a vendetta is taken to mean at least one
                // rival exists, otherwise reprimandChance would overflow.
                int minLevel = int.MaxValue;
                foreach (Vendetta.VendettaDescription description in Repository.Game.VendettaSystem.GetVendettaList(initiator))
                {
                    int temp = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, description.Rival);
                    if (temp < minLevel)
                        minLevel = temp;
                }
                // Subtracting the lowest rival level means a more negative relationship with a
                // rival raises the reprimand chance.
                reprimandChance -= minLevel;
            }
            reprimandChance += Repository.Game.CharacterSystem.GetValue(initiator, Statistic.StatisticKey.ProsecutionChance);
            reprimandChance -= magnitude;
            reprimandChance *= 10;
            if (ChanceGenerator.ChanceLessOrEqualRealized(reprimandChance))
                return FavorWay.InflictReprimand;
            return FavorWay.ObtainRewards;
        }

        public void SetTargetForPlayer(Wrappers.EffectEx effectEx, Character target)
        {
            Wrappers.FavorEffectEx favor = effectEx as Wrappers.FavorEffectEx;
            // A target is only stored when the wrapper's way is InflictReprimand.
            if (favor == null || favor.Way != FavorWay.InflictReprimand)
                return;
            favor.Target = target;
        }

        public Character GetTargetForPlayer(Wrappers.EffectEx effectEx)
        {
            Wrappers.FavorEffectEx favor = effectEx as Wrappers.FavorEffectEx;
            if (favor != null)
                return favor.Target;
            return null;
        }

        public Character GetTargetForAI(Character initiator)
        {
            Character target;
            // Example: ProsecutionChance 10 gives a chance of 60 of picking a random rival, when
            // at least one vendetta exists.
            int vendetaChance = 50 + Repository.Game.StatisticSystem.GetEntityValue(initiator, Statistic.StatisticKey.ProsecutionChance);
            List<Vendetta.VendettaDescription> descriptions = Repository.Game.VendettaSystem.GetVendettaList(initiator);
            if (descriptions.Count > 0 && ChanceGenerator.ChanceLessOrEqualRealized(vendetaChance))
                target = descriptions[RandomGenerator.Next(descriptions.Count)].Rival;
            else
                target = RootDB.GetRandomObject(Repository.Game.RelationshipSystem.GetLowRelationshipCharacters(initiator)) as Character
                    ?? RootDB.GetRandomObject(Repository.Game.RelationshipSystem.GetNonPositiveRelationshipCharacters(initiator)) as Character
                    ?? RootDB.GetRandomObject(Repository.GetList(typeof(Character))) as Character;
            return target;
        }

        #endregion

        #region Query
        public List<Instructor> GetFavouriteInstructors(Character initiator)
        {
            List<Instructor> result = Repository.Game.RelationshipSystem.GetInstructors(initiator);
            // Iterating backwards lets RemoveAt drop instructors with level 0 or below without
            // skipping entries.
            for (int i = result.Count - 1; i >= 0; i--)
            {
                int level = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, result[i]);
                if (level <= 0)
                    result.RemoveAt(i);
            }
            return result;
        }

        public Instructor GetAIInstructor(Student initiator)
        {
            if (initiator == null)
                return null;

            var teacherList = Repository.Game.RelationshipSystem.GetHighestRelationshipInstructors(initiator);
            // Only the first listed instructor's level is checked, then the result is picked at
            // random from the whole list.
            if (teacherList.Count == 0 || Repository.Game.RelationshipSystem.GetRelationshipLevel(teacherList[0], initiator) <= 0)
                return null;

            return teacherList[RandomGenerator.Next(teacherList.Count)];
        }
        #endregion

        private SystemExecutionResult InflictReprimand(Actor initiator, Instructor instructor, Character target)
        {
            if (initiator == null || instructor == null || target == null)
                return SystemExecutionResult.DefaultFailure;
            int level = Repository.Game.RelationshipSystem.GetRelationshipLevel(initiator, instructor);
            int targetLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(target, instructor);
            // The initiator must stand strictly higher with the instructor than the target does.
            // Example: 3 against -6 passes with amount 2, because -6 is at most -5; 3 against -4
            // passes with amount 1; 2 against 2 fails.
            if (level > targetLevel)
            {
                Repository.Game.ReprimandSystem.ReprimandConduct(target, instructor, targetLevel <= -5 ? 2 : 1);
                Repository.Game.RelationshipSystem.SetRelationshipLevel(initiator, instructor, 0);
                return SystemExecutionResult.Success;
            }
            return SystemExecutionResult.DefaultFailure;
        }

        private SystemExecutionResult CancelDuel(Character initiator, Instructor instructor)
        {
            if (initiator == null || instructor == null)
                return SystemExecutionResult.DefaultFailure;
            // The initiator must be in a duel. If they issued the challenge, the challenged side
            // and its second are reprimanded; otherwise the challenger side is.
            var duel = Repository.Game.DuelSystem.GetDuelForDuelist(initiator);
            if (duel != null)
            {
                if (initiator == duel.Challenger)
                {
                    Repository.Game.ReprimandSystem.ReprimandConduct(duel.Challenged, instructor, 1);
                    Repository.Game.ReprimandSystem.ReprimandConduct(duel.ChallengedSecond, instructor, 1);
                }
                else
                {
                    Repository.Game.ReprimandSystem.ReprimandConduct(duel.Challenger, instructor, 1);
                    Repository.Game.ReprimandSystem.ReprimandConduct(duel.ChallengerSecond, instructor, 1);
                }

                Repository.Game.RelationshipSystem.SetRelationshipLevel(initiator, instructor, 0);
                // The relationship is reset before the duel ends, and the result of DuelSystem.End
                // is returned as is.
                return Repository.Game.DuelSystem.End(duel);
            }
            return SystemExecutionResult.DefaultFailure;
        }

        public List<FavorWay> GetWays()
        {
            // A new list is built on each call, so callers may change it freely.
            List<FavorWay> result = new List<FavorWay>()
            {
                FavorWay.ObtainRewards,
                FavorWay.CancelDuel,
                FavorWay.InflictReprimand
            };
            return result;
        }
    }
}
