/*
 * Tracks duels between rival characters and applies their social consequences. StartDuel registers
 * a duel from an Initiate effect, and script callbacks then set its type, hour, seconds and
 * location through the resolved duelist. StartCombat checks attendance and either hands the duel
 * to the combat system or ends it in favour of the one duelist who came. DoTriumph, DoRadicule and
 * KeepSilent turn the outcome into relationship changes. Initialize picks by name the two skills
 * used to weigh those changes and the default location, and all three pieces of state are saved
 * and loaded in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Common.Commands;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.Feedback;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.GameSystems
{
    [Serializable]
    public class DuelSystem : BaseSystem
    {
        #region fields

        /// <summary>
        /// Filled by name in Initialize and passed as an array to the Duel power calculations.
        /// </summary>
        private List<Skill> _skills = new List<Skill>();
        public List<Skill> Skills { get { return _skills; } }
        /// <summary>
        /// Active duels; a duel leaves this list only through End.
        /// </summary>
        private List<Duel> _duels = new List<Duel>();
        private Location _defaultDuelLocation;
        public Location DefaultDuelLocation { get { return _defaultDuelLocation; } }
        #endregion

        public override void Initialize()
        {
            base.Initialize();
            // Matching is by exact name, so a renamed skill or location simply stays absent; if
            // several locations share the name, the last one wins.
            foreach (Skill skill in Repository.GetList(typeof(Skill)))
                if (skill.Name == "Beguile" || skill.Name == "Rhetoric")
                    _skills.Add(skill);
            foreach (Location location in Repository.GetList(typeof(Location)))
                if (location.Name == "The Great Gate of the Telmero")
                    _defaultDuelLocation = location;
        }

        #region Save/Load

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // The order is skills, duels, then default location; LoadFromStream reads the same
            // order and replaces the stored values wholesale.
            PersistEntitySerializer.WritePersistEntityList(_skills, stream);
            PersistEntitySerializer.WritePersistEntityList(_duels, stream);
            PersistEntitySerializer.WritePersistEntity(_defaultDuelLocation, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _skills = PersistEntitySerializer.ReadPersistEntityList<Skill>(stream);
            _duels = PersistEntitySerializer.ReadPersistEntityList<Duel>(stream);
            _defaultDuelLocation = PersistEntitySerializer.ReadPersistEntity<Location>(stream);
        }

        #endregion

        #region common methods

        /// <summary>
        /// Creates a duel only from an Initiate effect whose target resolves to two characters.
        /// Neither character may already be duelling, and the two must be rivals.
        /// </summary>
        public SystemExecutionResult StartDuel(ExecutionContext context)
        {
            EffectEx effectEx = context.CompiledContext as EffectEx;
            if (effectEx != null && effectEx.Effect.EffectType == EffectType.Initiate)
            {
                SelectionRelationItemResolveInfo resolvedEntities = effectEx.ResolvingInfo.Target as SelectionRelationItemResolveInfo;
                if (resolvedEntities == null)
                    return SystemExecutionResult.DefaultFailure;

                Character challenger = resolvedEntities.Entity as Character;
                if (challenger == null || InDuel(challenger))
                    return SystemExecutionResult.DefaultFailure;

                Character challenged = resolvedEntities.SecondEntity as Character;
                if (challenged == null || InDuel(challenged))
                    return SystemExecutionResult.DefaultFailure;

                if (!Repository.Game.VendettaSystem.IsCharacterRival(challenger, challenged))
                    return SystemExecutionResult.DefaultFailure;

                // The order of the two resolved entities does not matter to the roles: if the
                // initiator is the second entity, the roles swap so the initiator becomes the
                // challenger.
                if (context.Initiator == challenged)
                {
                    challenged = challenger;
                    challenger = context.Initiator as Character;
                }
                _duels.Add(Duel.Create(challenger, challenged));
                return SystemExecutionResult.Success;
            }
            return SystemExecutionResult.DefaultFailure;
        }

        /// <summary>
        /// Counts only duelists; GetDuelForMember does the wider lookup through Duel.Contains.
        /// </summary>
        public bool InDuel(Character character)
        {
            return GetDuelForDuelist(character) != null;
        }

        public Duel GetDuelForDuelist(Character character)
        {
            if (character != null)
                foreach (Duel duel in _duels)
                    if (duel.IsDuelist(character))
                        return duel;
            return null;
        }

        /// <summary>
        /// Same linear search as GetDuelForDuelist but uses Duel.Contains; AttendDuel relies on it
        /// to find the duel for the character it is given.
        /// </summary>
        public Duel GetDuelForMember(Character character)
        {
            if (character != null)
                foreach (Duel duel in _duels)
                    if (duel.Contains(character))
                        return duel;
            return null;
        }

        /// <summary>
        /// Ends the duel in which the character is a duelist; fails when there is none.
        /// </summary>
        public SystemExecutionResult End(Character character)
        {
            return End(GetDuelForDuelist(character));
        }

        public SystemExecutionResult End(Duel duel)
        {
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            _duels.Remove(duel);
            return SystemExecutionResult.Success;
        }

        /// <summary>
        /// Removes the duel first. It then settles the vendetta with the winner if the two are
        /// still rivals, and reports the result to each side with a flag telling whether that side
        /// won.
        /// </summary>
        public void EndDuel(Duel duel, Character winner)
        {
            End(duel);
            if (Repository.Game.VendettaSystem.IsCharacterRival(duel.Challenger, duel.Challenged))
                Repository.Game.VendettaSystem.LeaveVendetta(duel.Challenger, duel.Challenged, winner);
            GeneralFeedbackInfo feedbackInfo = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo(Repository.Game.NowDateTime);
            feedbackInfo.SetDuelConclusionFeedback(duel.Challenger, duel.Challenger == winner, duel.Challenged);
            feedbackInfo.SetDuelConclusionFeedback(duel.Challenged, duel.Challenged == winner, duel.Challenger);
        }

        public void AttendDuel(Character character)
        {
            Duel duel = GetDuelForMember(character);
            if (duel == null)
                return;
            duel.AttendDuel(character);
        }

        /// <summary>
        /// Collects the duels whose scheduled combat time equals the given time; the duels stay
        /// active after being returned.
        /// </summary>
        public List<Duel> GetAttendedDuels(GeneralTime combatTime)
        {
            List<Duel> duels = new List<Duel>();
            foreach (Duel duel in _duels)
                if (duel.CombatTime == combatTime)
                    duels.Add(duel);
            return duels;
        }

        #endregion

        #region script's methods

        /// <summary>
        /// Each script method below finds the duel through the resolved entity as a duelist. It
        /// fails if there is no such duel or if the Duel setter does not report Success.
        /// </summary>
        public SystemExecutionResult SetDuelType(ISelectionTerminalNode terminalNode, SelectionItemResolveInfo itemResolveInfo)
        {
            Duel duel = GetDuelForDuelist(GetDuelist(itemResolveInfo));
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            if (duel.SetDuelType(terminalNode) != DuelStatus.Success)
                return SystemExecutionResult.DefaultFailure;
            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult SetCombatHour(ISelectionTerminalNode terminalNode, SelectionItemResolveInfo itemResolveInfo)
        {
            Duel duel = GetDuelForDuelist(GetDuelist(itemResolveInfo));
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            if (duel.SetCombatHour(terminalNode) != DuelStatus.Success)
                return SystemExecutionResult.DefaultFailure;
            // A combat set for the current moment leaves no time to show up, so both duelists and
            // both seconds count as present.
            if (duel.CombatTime == Repository.Game.NowDateTime)
            {
                duel.ChallengerAttendance = true;
                duel.ChallengedAttendance = true;
                duel.ChallengerSecondAttendance = true;
                duel.ChallengedSecondAttendance = true;
            }
            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult SetChallengedSecond(PersistEntity entity, SelectionItemResolveInfo itemResolveInfo)
        {
            Duel duel = GetDuelForDuelist(GetDuelist(itemResolveInfo));
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            if (duel.SetChallengedSecond(entity as Character) != DuelStatus.Success)
                return SystemExecutionResult.DefaultFailure;
            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult SetChallengerSecond(PersistEntity entity, SelectionItemResolveInfo itemResolveInfo)
        {
            Duel duel = GetDuelForDuelist(GetDuelist(itemResolveInfo));
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            if (duel.SetChallengerSecond(entity as Character) != DuelStatus.Success)
                return SystemExecutionResult.DefaultFailure;
            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult SetLocation(PersistEntity entity, SelectionItemResolveInfo itemResolveInfo)
        {
            Duel duel = GetDuelForDuelist(GetDuelist(itemResolveInfo));
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            if (duel.SetLocation(entity as Location) != DuelStatus.Success)
                return SystemExecutionResult.DefaultFailure;
            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult StartCombat(Duel duel)
        {
            if (duel == null)
                return SystemExecutionResult.DefaultFailure;
            // A second who stayed away loses one relationship level with the duelist they were to
            // support.
            if (!duel.ChallengerSecondAttendance)
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(duel.Challenger, duel.ChallengerSecond, -1);
            if (!duel.ChallengedSecondAttendance)
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(duel.Challenged, duel.ChallengedSecond, -1);
            // When exactly one duelist came, that duelist wins by absence. The ridicule decision
            // runs for them, the duel ends with them as winner, and no combat is fought, hence the
            // failure result.
            if (!duel.ChallengerAttendance && duel.ChallengedAttendance)
            {
                AbsentDuelistRediculing(duel.Challenged, duel);

                EndDuel(duel, duel.Challenged);
                return SystemExecutionResult.DefaultFailure;
            }
            if (duel.ChallengerAttendance && !duel.ChallengedAttendance)
            {
                AbsentDuelistRediculing(duel.Challenger, duel);

                EndDuel(duel, duel.Challenger);
                return SystemExecutionResult.DefaultFailure;
            }
            // With both duelists absent the method fails without ending the duel, so it stays in
            // the active list.
            if (!duel.ChallengerAttendance && !duel.ChallengedAttendance)
                return SystemExecutionResult.DefaultFailure;
            // Only a fully attended duel reaches the combat system.
            if (Repository.Game.CombatSystem.ProcessCombat(duel) != CombatStatus.Success)
                return SystemExecutionResult.DefaultFailure;

            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult KeepSilent(Duel duel, Character winner)
        {
            if (duel == null || winner == null)
                return SystemExecutionResult.DefaultFailure;

            DoNotRedicule(duel, winner);

            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult DoTriumph(Duel duel, Character winner)
        {
            if (duel == null || winner == null)
                return SystemExecutionResult.DefaultFailure;

            // Integer division truncates toward zero before Math.Abs, so 12 gives 2, -7 gives 1,
            // and anything from -4 to 4 gives 0, which fails.
            int triumphPower = duel.GetTriumphPower(winner, _skills.ToArray());
            int relationshipPower = Math.Abs(triumphPower / 5);
            if (relationshipPower == 0)
                return SystemExecutionResult.DefaultFailure;

            // A positive power credits the winner and a negative one credits the loser instead.
            // The credited character gains that many points with the characters
            // GetLowRelationshipCharacters returns for the other duelist. They lose as many with
            // those GetHighRelationshipCharacters returns.
            Character rival = triumphPower > 0 ? winner : duel.GetRival(winner);
            Repository.Game.RelationshipSystem.ExpandRelationships(rival, Repository.Game.RelationshipSystem.GetLowRelationshipCharacters(duel.GetRival(rival)), relationshipPower);
            Repository.Game.RelationshipSystem.ExpandRelationships(rival, Repository.Game.RelationshipSystem.GetHighRelationshipCharacters(duel.GetRival(rival)), -relationshipPower);
            // A triumph also applies the keep-silent gains for the winner.
            DoNotRedicule(duel, winner);

            return SystemExecutionResult.Success;
        }

        public SystemExecutionResult DoRadicule(Duel duel, Character winner)
        {
            if (duel == null || winner == null)
                return SystemExecutionResult.DefaultFailure;

            int radiculePower = duel.GetRadiculePower(winner, _skills.ToArray());
            int relationshipPower = Math.Abs(radiculePower / 5);
            // The ridicule falls on the loser for positive power and on the winner for negative
            // power, so a failed ridicule backfires.
            Character rival = radiculePower > 0 ? duel.GetRival(winner) : winner;
            // Penalties shrink with closeness: with power 3, clique members lose 1, the rest of
            // the college 2 and everyone outside the college 3. With power 1 only outsiders are
            // affected, and a character without a clique skips the first step.
            if (relationshipPower - 2 > 0 && rival.Clique != null)
                Repository.Game.RelationshipSystem.ExpandRelationships(rival, rival.Clique.Characters, -(relationshipPower - 2));
            if (relationshipPower - 1 > 0)
                Repository.Game.RelationshipSystem.ExpandRelationships(rival, GetRivalCollegeWithoutRivalClique(rival), -(relationshipPower - 1));
            if (relationshipPower > 0)
                Repository.Game.RelationshipSystem.ExpandRelationships(rival, GetAllStudentsWithoutRivalCollege(rival), -relationshipPower);

            return SystemExecutionResult.Success;
        }

        #endregion

        #region private methods

        /// <summary>
        /// For a student, a first roll on Prosecution leads to a triumph; if it misses, a second
        /// independent roll on the same chance leads to ridicule, and otherwise the duelist keeps
        /// silent. For a player, the outcome goes through a ResultsForKeyword command carrying the
        /// duel and the winner, sent after the dispatcher's IsSynchro is switched off.
        /// </summary>
        private void AbsentDuelistRediculing(Character duelist, Duel duel)
        {
            if (duelist is Student)
            {
                if (ChanceGenerator.ChanceLessOrEqualRealized(((Student)duelist).Prosecution))
                    DoTriumph(duel, duelist);
                else if (ChanceGenerator.ChanceLessOrEqualRealized(((Student)duelist).Prosecution))
                    DoRadicule(duel, duelist);
                else
                    DoNotRedicule(duel, duelist);
            }
            if (duelist is Player)
            {
                CommandDispatcher.Instance.IsSynchro = false;
                CommandParam commandParam = new CommandParam();
                commandParam.SetValue("EndDuel", true);
                commandParam.SetValue("Duel", duel);
                commandParam.SetValue("WinnerDuel", duelist);
                CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ResultsForKeyword, (ICommandParam)commandParam), true);
            }
        }


        /// <summary>
        /// Gains use a divisor of 10 and grow with distance from the rival. With 35 the power is 3,
        /// so the winner gains 1 relationship level with the rival, 2 with the rest of the rival's
        /// clique and 3 with the rival's college outside that clique. Zero or negative power
        /// changes nothing.
        /// </summary>
        private void DoNotRedicule(Duel duel, Character winner)
        {
            int doNotRadiculePower = duel.GetNotRadiculePower(winner, _skills.ToArray());
            int power = doNotRadiculePower / 10;
            if (power <= 0)
                return;
            if (power - 2 > 0)
                Repository.Game.RelationshipSystem.ExpandRelationshipLevel(winner, duel.GetRival(winner), power - 2);
            if (power - 1 > 0)
                Repository.Game.RelationshipSystem.ExpandRelationships(winner, GetRivalCliqueWithoutRival(duel.GetRival(winner)), power - 1);
            Repository.Game.RelationshipSystem.ExpandRelationships(winner, GetRivalCollegeWithoutRivalClique(duel.GetRival(winner)), power);
        }

        /// <summary>
        /// Returns every character in the repository that is not listed among the given character's
        /// college students.
        /// </summary>
        private IEnumerable<Character> GetAllStudentsWithoutRivalCollege(Character target)
        {
            List<Character> characters = new List<Character>();
            foreach (Character character in Repository.GetList(typeof(Character)))
                if (!target.College.Students.Contains(character))
                    characters.Add(character);
            return characters;
        }

        /// <summary>
        /// Excludes the whole clique when the rival has one, and otherwise only the rival;
        /// rival.College must not be null.
        /// </summary>
        private IEnumerable<Character> GetRivalCollegeWithoutRivalClique(Character rival)
        {
            List<Character> characters = new List<Character>();
            foreach (Character character in rival.College.Students)
                if (rival.Clique != null)
                {
                    if (!rival.Clique.Characters.Contains(character))
                        characters.Add(character);
                }
                else if (character != rival)
                    characters.Add(character);
            return characters;
        }

        /// <summary>
        /// Empty when the rival has no clique.
        /// </summary>
        private IEnumerable<Character> GetRivalCliqueWithoutRival(Character rival)
        {
            List<Character> characters = new List<Character>();
            if (rival.Clique == null)
                return characters;
            foreach (Character character in rival.Clique.Characters)
                if (character != rival)
                    characters.Add(character);
            return characters;
        }

        /// <summary>
        /// Null when the resolved entity is not a character, which makes the script methods fail.
        /// </summary>
        private Character GetDuelist(SelectionItemResolveInfo itemResolveInfo)
        {
            return itemResolveInfo.Entity as Character;
        }

        #endregion
    }
}
