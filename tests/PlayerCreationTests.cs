using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Telmero.GameSystems;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player wizard through the calls its pages make (CreatePlayerAdapter's attribute and
    /// background descriptions are WPF objects, so the creation system is called as they call it).
    /// </summary>
    public class PlayerCreationTests
    {
        private static Background Background(string name)
        {
            return Repository.FindObject<Background>(p => ((Background)p).Name == name);
        }

        /// <summary>
        /// An attribute step as AttributeDescription takes it: the value changes only when the
        /// creation system allows it.
        /// </summary>
        private static bool Step(CharacterCreationSystem creation, AttributeType type, int step)
        {
            return step > 0
                ? creation.CanIncreaseAttributeValue(type) && creation.IncreaseAttributeValue(type)
                : creation.CanDecreaseAttributeValue(type) && creation.DecreaseAttributeValue(type);
        }

        [Fact]
        public void ThePlayerIsCreatedFromTheWizardsChoices()
        {
            NewGame.Create();
            CharacterCreationSystem creation = Repository.Game.CharacterCreationSystem;
            Player player = creation.Player;

            // Page 1: name and gender.
            player.FirstName = "Ann";
            player.Surname = "Lee";
            player.Gender = GenderType.Female;

            // Page 2: two points on Intelligence.
            Assert.True(Step(creation, AttributeType.Intelligence, 1));
            Assert.True(Step(creation, AttributeType.Intelligence, 1));

            // Page 3: the background types in their order, one background from each.
            List<BackgroundType> types = creation.GetBackgroundTypes();
            Assert.Equal(new[] { "Origin", "Family" }, types.Select(p => p.Name));
            Assert.Contains(Background("Farmland"), creation.GetBackgrounds(types[0]));
            Assert.True(creation.SelectBackground(Background("Farmland")));
            Assert.True(creation.SelectBackground(Background("Merchants")));

            // Page 4: the default college with its own class and one class more.
            Assert.Equal("Vernin", player.College.Name);
            IList<Clazz> additional = creation.GetAdditionalClasses(player.College, new Clazz[0]);
            Clazz herbs = additional.Single(p => p.Name == "Herbs");
            player.Clazzes = new List<Clazz> { player.College.Classes[0], herbs, null, null, null, null };

            // Page 5: next starts the game.
            creation.StartGame();
            DayTests.WaitForAI();

            Assert.Equal("Ann Lee", player.DisplayName);
            Assert.Equal(3, player.GetAttribute(AttributeType.Intelligence).Value);
            Assert.Equal(1, player.GetAttribute(AttributeType.Charm).Value);
            Assert.Equal(3, creation.AttributesPoints);
            Assert.Equal(10 - 2 - 0 - 2, creation.CommonPoints);
            Assert.Equal(new[] { "Farmland", "Merchants" }, player.Backgrounds.Select(p => p.Name));
            Assert.Contains(player, player.College.Students);
            Skill sneaking = Repository.FindObject<Skill>(p => ((Skill)p).Name == "Sneaking");
            Assert.Equal(1, Repository.Game.SkillSystem.GetActorSkillLevel(player, sneaking));
        }

        [Fact]
        public void AttributeStepsStayWithinTheirBoundsAndPoints()
        {
            NewGame.Create();
            CharacterCreationSystem creation = Repository.Game.CharacterCreationSystem;

            // Every attribute starts at 1, the lowest value.
            Assert.False(Step(creation, AttributeType.Luck, -1));
            Assert.False(creation.ChangeAttribute(AttributeType.Luck, 0));
            // 3 is the highest start value.
            Assert.False(creation.ChangeAttribute(AttributeType.Luck, 4));
            Assert.True(creation.ChangeAttribute(AttributeType.Luck, 3));
            Assert.False(Step(creation, AttributeType.Luck, 1));
            // Five attribute points in all.
            Assert.True(creation.ChangeAttribute(AttributeType.Charm, 3));
            Assert.False(creation.ChangeAttribute(AttributeType.Fitness, 3));
            Assert.True(Step(creation, AttributeType.Fitness, 1));
            Assert.Equal(0, creation.AttributesPoints);
            Assert.False(Step(creation, AttributeType.Strength, 1));
            Assert.Equal(5, creation.CommonPoints);
            // A point taken back can be spent again.
            Assert.True(Step(creation, AttributeType.Luck, -1));
            Assert.True(Step(creation, AttributeType.Strength, 1));
            Assert.Equal(2, creation.Player.GetAttribute(AttributeType.Strength).Value);
        }

        [Fact]
        public void BackgroundsAreRefusedBeyondThePointsAndTheirKind()
        {
            NewGame.Create();
            CharacterCreationSystem creation = Repository.Game.CharacterCreationSystem;
            creation.ChangeAttribute(AttributeType.Luck, 3);
            creation.ChangeAttribute(AttributeType.Charm, 3);

            // 6 common points are left: Nobility at 6 fits, but not once 2 more are spent.
            Assert.True(creation.IsEnabledBackground(Background("Nobility")));
            Assert.True(creation.SelectBackground(Background("Merchants")));
            Assert.False(creation.IsEnabledBackground(Background("Nobility")));
            Assert.False(creation.SelectBackground(Background("Nobility")));

            // One free background per type.
            Assert.True(creation.SelectBackground(Background("Farmland")));
            Assert.False(creation.SelectBackground(Background("Harbour")));

            // Debts gives 2 points back; once they are spent it cannot be dropped.
            Assert.True(creation.SelectBackground(Background("Debts")));
            Assert.Equal(6, creation.CommonPoints);
            // The page refreshes its list, as the adapter does on entering a type again.
            Assert.True(creation.IsEnabledBackground(Background("Nobility")));
            Assert.True(creation.SelectBackground(Background("Nobility")));
            Assert.Equal(0, creation.CommonPoints);
            Assert.False(creation.DeselectBackground(Background("Debts")));
            Assert.True(creation.IsSelectedBackground(Background("Debts")));
        }
    }
}
