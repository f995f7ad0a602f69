using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.AI;
using Telmero.Roll;
using Telmero.Scheduler;
using Telmero.Wrappers;
using Telmero.Statistic;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Pins RandomGenerator for the length of a using block: every draw of Next(min, max) is
    /// answered by the given function (Next(max) as Next(0, max)); the game's own generator is put
    /// back at the end. The game seeds it from the clock, so a roll is otherwise not repeatable.
    /// The music is off meanwhile, as its timer thread draws the next track from the same generator.
    /// </summary>
    internal sealed class PinnedRandom : Random, IDisposable
    {
        private static readonly FieldInfo Field = typeof(RandomGenerator).GetField("_rnd", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly Func<int, int, int> _next;
        private readonly object _saved;
        private readonly bool _musicDisabled = MediaSystem.Disable;

        private PinnedRandom(Func<int, int, int> next)
        {
            _next = next;
            MediaSystem.Disable = true;
            _saved = Field.GetValue(null);
            Field.SetValue(null, this);
        }

        /// <summary>Every draw comes out at the top of its range.</summary>
        public static PinnedRandom Top()
        {
            return new PinnedRandom((min, max) => max > min ? max - 1 : min);
        }

        /// <summary>Every draw comes out at the bottom of its range.</summary>
        public static PinnedRandom Bottom()
        {
            return new PinnedRandom((min, max) => min);
        }

        /// <summary>
        /// Percentage draws (1..100) come out at 100, so no chance of success or failure comes
        /// up; every other draw takes the next of the given values in turn.
        /// </summary>
        public static PinnedRandom Sequence(params int[] values)
        {
            int i = 0;
            return new PinnedRandom((min, max) => min == 1 && max == 101 ? 100 : values[i++ % values.Length]);
        }

        public override int Next(int maxValue)
        {
            if (maxValue < 0) throw new ArgumentOutOfRangeException("maxValue");
            return maxValue == 0 ? 0 : _next(0, maxValue);
        }

        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException("minValue");
            return _next(minValue, maxValue);
        }

        public override double NextDouble()
        {
            return 0.5;
        }

        public void Dispose()
        {
            Field.SetValue(null, _saved);
            MediaSystem.Disable = _musicDisabled;
        }
    }

    internal static class Rules
    {
        public static Student Student(int number)
        {
            return Repository.GetList<Student>().First(p => p.Name == "Rimbal South Student " + number);
        }

        public static Skill Skill(string name)
        {
            return Repository.GetList<Skill>().Single(p => p.Name == name);
        }

        /// <summary>An Active roll of Fitness with the Duel skill on both sides, made for the test.</summary>
        public static ContentModel.Roll DuelRoll(RootObject game)
        {
            ContentModel.Roll roll = game.RootDB.CreateAndSaveObject<ContentModel.Roll>();
            roll.RollType = RollType.Active;
            roll.Initiator = game.RootDB.CreateAndSaveObject<RollInitiator>();
            roll.Initiator.Attribute = AttributeType.Fitness;
            roll.Initiator.Skill = Skill("Duel");
            roll.Target = game.RootDB.CreateAndSaveObject<RollTarget>();
            roll.Target.Attribute = AttributeType.Fitness;
            roll.Target.Skill = Skill("Duel");
            return roll;
        }

        /// <summary>A condition that holds from now for the given ticks (0: for ever).</summary>
        public static DurationCondition For(RootObject game, int ticks)
        {
            return DurationCondition.Create(ticks, game.DateAndTimeSystem.CurrentTimer.CurrentTime);
        }

        /// <summary>The game clock moves on a day.</summary>
        public static void NextDay(RootObject game)
        {
            game.DateAndTimeSystem.GeneralTimer.CurrentTime = DateAndTimeHelper.AddDays(game.NowDateTime, 1);
        }
    }

    /// <summary>
    /// Rolls: RollSystem.Power and a roll between an initiator and a target, with the re-roll and
    /// substitution rules that change it. The Rimbal South students have every main attribute and
    /// Power at 5 and the Duel skill at 1.
    /// </summary>
    public class RollTests
    {
        [Fact]
        public void PowerIsTheSkillPlusADrawBelowTwiceTheAttribute()
        {
            RootObject game = NewGame.Create();
            Student student = Rules.Student(1);
            Skill duel = Rules.Skill("Duel");

            using (PinnedRandom.Top())
            {
                Assert.Equal(1 + 9, game.RollSystem.Power(student, duel, AttributeType.Fitness));
                // A roll on no attribute (the duel circle's) is the skill alone.
                Assert.Equal(1, game.RollSystem.Power(student, duel, AttributeType.Unknown));
            }
            using (PinnedRandom.Bottom())
            {
                Assert.Equal(1, game.RollSystem.Power(student, duel, AttributeType.Fitness));
            }
        }

        /// <summary>
        /// An Active roll: each side draws 1..twice its attribute and adds its skill, then a tenth
        /// of its glory (at most 2); illness takes 5, and a power never goes below 0.
        /// </summary>
        [Fact]
        public void AnActiveRollPitsBothSidesDrawsWithGloryAndIllness()
        {
            RootObject game = NewGame.Create();
            Student initiator = Rules.Student(1);
            Student target = Rules.Student(2);
            ContentModel.Roll roll = Rules.DuelRoll(game);

            using (PinnedRandom.Top())
            {
                RollResult result = game.RollSystem.CalculateRoll(initiator, target, roll);
                Assert.Equal(10 + 1, result.InitiatorPower);
                Assert.Equal(10 + 1, result.TargetPower);

                game.StatisticSystem.GetEntityStatistic(initiator).SetValue(StatisticKey.Glory, 37);
                game.StatisticSystem.GetEntityStatistic(target).SetValue(StatisticKey.Glory, -15);
                result = game.RollSystem.CalculateRoll(initiator, target, roll);
                Assert.Equal(10 + 1 + 2, result.InitiatorPower);
                Assert.Equal(10 + 1 - 2, result.TargetPower);
            }
            using (PinnedRandom.Bottom())
            {
                game.StatisticSystem.GetEntityStatistic(initiator).SetValue(StatisticKey.Glory, 0);
                initiator.IsIll = true;
                RollResult result = game.RollSystem.CalculateRoll(initiator, target, roll);
                Assert.Equal(0, result.InitiatorPower);
            }
        }

        /// <summary>
        /// A re-roll rule on a roller rolls again Magnitude times and keeps the worst or the best;
        /// the last rule added wins, and a rule ends with its condition.
        /// </summary>
        [Fact]
        public void AReRollKeepsTheWorstOrBestDrawWhileItsConditionHolds()
        {
            RootObject game = NewGame.Create();
            Student initiator = Rules.Student(1);
            Student target = Rules.Student(2);
            ContentModel.Roll roll = Rules.DuelRoll(game);
            Func<int> roll537 = () =>
            {
                using (PinnedRandom.Sequence(5, 3, 9, 7))
                {
                    return game.RollSystem.CalculateRoll(initiator, target, roll).InitiatorPower;
                }
            };

            Assert.Equal(5 + 1, roll537());

            Assert.Equal(SystemExecutionResult.Success, game.RollSystem.ReRoll(initiator, initiator, null, ReRollType.Worst, 2, Rules.For(game, 1)));
            Assert.Equal(3 + 1, roll537());

            Assert.Equal(SystemExecutionResult.Success, game.RollSystem.ReRoll(initiator, initiator, null, ReRollType.Best, 2, Rules.For(game, 1)));
            Assert.Equal(9 + 1, roll537());

            // Nobody grants a re-roll in the name of the system.
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.RollSystem.ReRoll(game.SystemObjects.DeusExMachina, target, null, ReRollType.Best, 2, Rules.For(game, 1)));

            Rules.NextDay(game);
            game.RollSystem.Update();
            Assert.Equal(5 + 1, roll537());
        }

        /// <summary>
        /// A substitution makes the roller roll another attribute or skill in place of the roll's
        /// own; only same-kind pairs are taken.
        /// </summary>
        [Fact]
        public void ASubstitutionRollsAnotherAttributeAndSkill()
        {
            RootObject game = NewGame.Create();
            Student initiator = Rules.Student(1);
            Student target = Rules.Student(2);
            ContentModel.Roll roll = Rules.DuelRoll(game);
            Skill duel = Rules.Skill("Duel");
            Skill lore = Rules.Skill("Lore");

            Assert.Equal(SystemExecutionResult.DefaultFailure, game.RollSystem.Substitution(initiator, AttributeType.Channel, duel, initiator, null, Rules.For(game, 0)));
            // Channel, which the student has not got, in place of Fitness 5.
            Assert.Equal(SystemExecutionResult.Success, game.RollSystem.Substitution(initiator, AttributeType.Channel, AttributeType.Fitness, initiator, null, Rules.For(game, 0)));
            using (PinnedRandom.Top())
            {
                Assert.Equal(1 + 1, game.RollSystem.CalculateRoll(initiator, target, roll).InitiatorPower);
                Assert.Equal(10 + 1, game.RollSystem.CalculateRoll(target, initiator, roll).InitiatorPower);
            }

            // Lore, which the student has not got, in place of Duel 1.
            Assert.Equal(SystemExecutionResult.Success, game.RollSystem.Substitution(initiator, lore, duel, initiator, null, Rules.For(game, 0)));
            using (PinnedRandom.Top())
            {
                Assert.Equal(1, game.RollSystem.CalculateRoll(initiator, target, roll).InitiatorPower);
            }
        }
    }

    /// <summary>
    /// Statistics: the modifiers an EntityStatistic keeps on a value key (below 128) and on a list
    /// key (128 and up), with the conditions that end them.
    /// </summary>
    public class StatisticTests
    {
        [Fact]
        public void ATemporaryModifierEndsWithItsCondition()
        {
            RootObject game = NewGame.Create();
            Student student = Rules.Student(1);
            EntityStatistic statistic = game.StatisticSystem.GetEntityStatistic(student);

            statistic.ChangeValue(StatisticKey.Glory, Rules.For(game, 1), 3);
            statistic.ChangeValue(StatisticKey.Glory, Rules.For(game, 0), 2);
            Assert.Equal(5, statistic.GetValue(StatisticKey.Glory));

            Rules.NextDay(game);
            game.StatisticSystem.Update();
            Assert.Equal(2, statistic.GetValue(StatisticKey.Glory));
        }

        /// <summary>
        /// A forced value replaces the sum and stops later additions; RemoveValues clears all the
        /// modifiers before it, leaving the base; values are held within their hard levels.
        /// </summary>
        [Fact]
        public void AForcedValueWinsAndRemoveAllGoesBackToTheBase()
        {
            RootObject game = NewGame.Create();
            EntityStatistic statistic = game.StatisticSystem.GetEntityStatistic(Rules.Student(1));

            statistic.ChangeValue(StatisticKey.Glory, Rules.For(game, 0), 2);
            statistic.SetValue(StatisticKey.Glory, Rules.For(game, 0), 10);
            statistic.ChangeValue(StatisticKey.Glory, Rules.For(game, 0), 3);
            Assert.Equal(10, statistic.GetValue(StatisticKey.Glory));

            statistic.RemoveValues(StatisticKey.Glory);
            Assert.Equal(0, statistic.GetValue(StatisticKey.Glory));
            statistic.ChangeValue(StatisticKey.Glory, Rules.For(game, 0), 1);
            Assert.Equal(1, statistic.GetValue(StatisticKey.Glory));

            statistic.ChangeValue(StatisticKey.Glory, Rules.For(game, 0), 500);
            Assert.Equal(100, statistic.GetValue(StatisticKey.Glory));
        }

        [Fact]
        public void AListKeyAddsAndRemovesEntitiesAndRefusesValues()
        {
            RootObject game = NewGame.Create();
            EntityStatistic statistic = game.StatisticSystem.GetEntityStatistic(Rules.Student(1));
            Spell shine = Repository.GetList<Spell>().Single(p => p.Name == "Shine");

            statistic.AddValue(StatisticKey.Spells, Rules.For(game, 0), shine);
            Assert.Contains(shine, statistic.GetValues(StatisticKey.Spells));
            statistic.RemoveValue(StatisticKey.Spells, shine);
            Assert.DoesNotContain(shine, statistic.GetValues(StatisticKey.Spells));

            // 128 (Abilities) is the first list key; the keys below it hold values.
            Assert.Throws<ArgumentException>(() => statistic.ChangeValue(StatisticKey.Abilities, Rules.For(game, 0), 1));
            Assert.Throws<ArgumentException>(() => statistic.AddValue(StatisticKey.Resolve, Rules.For(game, 0), shine));
            Assert.Throws<ArgumentException>(() => statistic.SetValue(StatisticKey.Spells, 1));
        }
    }

    /// <summary>
    /// Enchanting: EnchantPhemes rolls the initiator's Cunning with the Enchant skill for each
    /// pheme laid on the item, a chance below 100; with the percentage draw pinned at 100 every
    /// roll fails, and a failed roll keeps a pheme of the same spell type only if the player
    /// fully knows it.
    /// </summary>
    public class EnchantRuleTests
    {
        [Fact]
        public void AFailedEnchantKeepsOnlyAKnownPhemeOfTheSameType()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;
            Pheme glow = Repository.GetList<Pheme>().Single(p => p.Name == "Glow");
            List<ItemInstance> rings = game.PurchaseSystem.GetAvailiableMerchants(player)
                .SelectMany(p => game.PurchaseSystem.GetAvailiableItems(p)).Where(p => p.Name == "Ring").ToList();
            ItemInstance ring = rings.First();
            using (PinnedRandom.Top())
            {

            game.EnchantSystem.AddPotentialPheme(glow, ring);
            Assert.Empty(game.EnchantSystem.EnchantPhemes(player, ring));
            Assert.Empty(game.EnchantSystem.GetPotentialPhemes(ring));
            Assert.Empty(game.EnchantSystem.GetEnchantedPhemes(ring));

            game.InformationSystem.Inform(player, player, glow);
            game.EnchantSystem.AddPotentialPheme(glow, ring);
            Assert.Equal(new[] { glow }, game.EnchantSystem.EnchantPhemes(player, ring));
            Assert.Empty(game.EnchantSystem.GetPotentialPhemes(ring));
            Assert.Equal(new[] { glow }, game.EnchantSystem.GetEnchantedPhemes(ring));
            }
        }
    }
    /// <summary>
    /// Effects as the game applies them (DeusExMachinaSystem.Execute, the path of a story's
    /// benefits): an Expand of the Expand tree's Vitality node on the one who acts adds its
    /// magnitude to the base value, held within the hard levels, and a negative base counts as 0.
    /// </summary>
    public class EffectRuleTests
    {
        private static Effect ExpandVitality(RootObject game, int magnitude)
        {
            Effect effect = game.RootDB.CreateAndSaveObject<Effect>();
            effect.EffectType = EffectType.Expand;
            effect.Magnitude = magnitude;
            effect.Subject = game.RootDB.CreateAndSaveObject<SelectionItem>();
            effect.Subject.SelectionPath = "880001/880002/880041";
            effect.Target = game.RootDB.CreateAndSaveObject<SelectionItem>();
            effect.Target.SelectionPath = "40001/40015/40136";
            return effect;
        }

        [Fact]
        public void AnExpandRaisesTheBaseValueWithinItsBounds()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;
            EntityStatistic statistic = game.StatisticSystem.GetEntityStatistic(player);

            statistic.SetValue(StatisticKey.VitalityLevel, 10);
            game.DeusExMachinaSystem.Execute(player, ExpandVitality(game, 3));
            Assert.Equal(13, statistic.GetValue(StatisticKey.VitalityLevel));

            statistic.SetValue(StatisticKey.VitalityLevel, 99);
            game.DeusExMachinaSystem.Execute(player, ExpandVitality(game, 3));
            Assert.Equal(100, statistic.GetValue(StatisticKey.VitalityLevel));

            statistic.SetValue(StatisticKey.VitalityLevel, -5);
            game.DeusExMachinaSystem.Execute(player, ExpandVitality(game, 3));
            Assert.Equal(3, statistic.GetValue(StatisticKey.VitalityLevel));
        }
    }
    /// <summary>
    /// AI choice: AISystem.SetSchedulerAction plans a student's day from its AI tables, in the
    /// slots that hold Rest (class slots stay). The test's student Planner knows "Study" (+2
    /// stress on oneself) and "Tease" (+1 on someone chosen); its one weighted table, the personal
    /// one, wants at least +2 stress on anyone: "Study" matches it, "Tease" falls short of it.
    /// Erraticity 0, so its choice takes no chance.
    /// </summary>
    public class AIChoiceTests
    {
        private static Student Planner(RootObject game)
        {
            Student planner = game.RootDB.CreateAndSaveObject<Student>();
            Student other = Rules.Student(1);
            planner.Personality = game.RootDB.CreateAndSaveObject<Personality>();
            planner.Personality.Confidence = 5;
            planner.PersonalAI = game.RootDB.CreateAndSaveObject<PersonalAITable>();
            planner.PersonalMagnitude = 100;
            AIEffect wish = game.RootDB.CreateAndSaveObject<AIEffect>();
            wish.Effect = game.RootDB.CreateAndSaveObject<Effect>();
            wish.Effect.EffectType = EffectType.Increase;
            wish.Effect.Magnitude = 2;
            wish.Effect.Subject = Repository.FindObject<Effect>(p => ((Effect)p).Name == "Study stress").Subject;
            wish.AITable = planner.PersonalAI;
            wish.Value = 100;
            planner.PersonalAI.Effects.Add(wish);
            planner.StudiesAI = other.StudiesAI;
            planner.InterestsAI = other.InterestsAI;
            planner.VendettaAI = other.VendettaAI;
            planner.GoalAI = other.GoalAI;
            planner.Actions.Add(Repository.FindObject<ContentModel.Action>(p => ((ContentModel.Action)p).Name == "Study"));
            planner.Actions.Add(Repository.FindObject<ContentModel.Action>(p => ((ContentModel.Action)p).Name == "Tease"));
            // The AI keeps a state bag for each student it found when it started.
            game.AISystem.Initialize();
            return planner;
        }

        [Fact]
        public void TheActionMatchingTheTablesEffectFillsTheRestSlot()
        {
            RootObject game = NewGame.Create();
            Student planner = Planner(game);
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(planner, game.NowDateTime.AddDays(1));
            ActionEx morning = day.MorningAction.Action;
            Assert.IsType<SpecialActionRestEx>(day.EveningAction.Action);

            game.AISystem.SetSchedulerAction(day);

            Assert.Equal("Study", day.EveningAction.Action.Action.Name);
            Assert.Same(morning, day.MorningAction.Action);
            AIStateBag bag = game.AISystem.GetAIStateBag(planner);
            AIEffect wish = bag.GetOptionSource(day.EveningAction.Action.Action).AIEffect;
            Assert.Same(planner.PersonalAI, wish.AITable);
            Assert.True(bag.ContainsAISource(Repository.FindObject<ContentModel.Action>(p => ((ContentModel.Action)p).Name == "Study"), wish.Effect));
            Assert.False(bag.ContainsAISource(Repository.FindObject<ContentModel.Action>(p => ((ContentModel.Action)p).Name == "Tease"), wish.Effect));
        }
    }
}
