/*
 * Runs the information, relationship, clique and familiar systems against the shipped content,
 * each test starting its own game with NewGame.Create and fetching entities from Repository by
 * name. The tests check which properties each information level unlocks, that a second telling of
 * a fully known character counts as blackmail, that a relationship shows its level from both sides
 * and stops at 10, and how cliques and familiars get their names.
 */
using System.Linq;
using ContentModel;
using Telmero.Core.Adapters;
using Telmero.GameSystems;
using Telmero.Objects;
using Telmero.Statistic;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Information and relations: what the information, Relations, Clique and Familiar
    /// views read from the systems and RelationshipsAdapter, from the shipped content: its town
    /// character Tom, instructor Ada, the Library, the Lore skill and the familiar Mittens.
    /// </summary>
    public class InformationTests
    {
        /// <summary>
        /// Single throws unless exactly one character is named Tom. The clique test calls this
        /// repeatedly and compares the results with Assert.Same, so it relies on getting the same
        /// stored object each time.
        /// </summary>
        private static Character Tom()
        {
            return Repository.GetList<Character>().Single(p => p.FirstName == "Tom");
        }

        private static Instructor Ada()
        {
            return Repository.GetList<Instructor>().Single(p => p.Name == "Ada Quill");
        }

        [Fact]
        public void InformationIsBuiltForACharacterASkillAndALocation()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;
            Character tom = Tom();
            Skill lore = Repository.GetList<Skill>().Single(p => p.Name == "Lore");
            Location library = Repository.GetList<Location>().Single(p => p.Name == "Library");

            // Unknown: the character page shows only names, description and the plain
            // character's college and familiar; the attributes stay hidden.
            Assert.Equal(InformationLevel.None, game.InformationSystem.GetInformationLevel(player, tom));
            Assert.True(game.InformationSystem.IsPropertyAvailable(tom, "Description"));
            Assert.True(game.InformationSystem.IsPropertyAvailable(tom, "Familiar"));
            Assert.False(game.InformationSystem.IsPropertyAvailable(tom, "Attributes"));
            // The player has no Lore skill yet; informing them of it below creates the skill at
            // level 0.
            Assert.Null(game.SkillSystem.GetActorSkill(player, lore));

            // Informing the player of a character, a skill or a location raises that subject to
            // Full in a single call.
            foreach (PersistEntity subject in new PersistEntity[] { tom, lore, library })
            {
                // The player is both the one who tells and the one who learns.
                game.InformationSystem.Inform(player, player, subject);
                Assert.Equal(InformationLevel.Full, game.InformationSystem.GetInformationLevel(player, subject));
            }

            Assert.True(game.InformationSystem.IsPropertyAvailable(tom, "Attributes"));
            // Even at Full, a property name the system does not know is reported as unavailable.
            Assert.False(game.InformationSystem.IsPropertyAvailable(tom, "NoSuchProperty"));
            // The skill page reads the player's skill, learned at level 0 with steps to go to the
            // next; the location page its description, and its type is known with it.
            Assert.Equal(0, game.SkillSystem.GetActorSkillLevel(game.SkillSystem.GetActorSkill(player, lore)));
            Assert.True(game.SkillSystem.GetNextLevelStepNumber(game.SkillSystem.GetActorSkill(player, lore)) > 0);
            Assert.Equal("Knowing old things.", lore.Description);
            Assert.Equal("Shelves of old books.", library.Description);
            Assert.Equal(InformationLevel.Full, game.InformationSystem.GetInformationLevel(player, library.LocationType));
            // An unknown lore name gives an empty string, not null.
            Assert.Equal(string.Empty, game.InformationSystem.GetNamedLoreText("No such lore"));
            Student student = Repository.GetList<Student>().First();
            // GetStudentSkills returns text and reports a missing student with "not found"; a real
            // student's first name and surname must resolve.
            Assert.DoesNotContain("not found", game.GetStudentSkills(student.FirstName, student.Surname));
        }

        [Fact]
        public void TellingOfAFullyKnownCharacterIsBlackmail()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;
            bool isBlackmail;

            // The first telling raises Tom from None to Full and is not blackmail.
            game.InformationSystem.Inform(player, player, Tom(), out isBlackmail);
            Assert.False(isBlackmail);
            // Telling again about a character who is already fully known sets the flag.
            game.InformationSystem.Inform(player, player, Tom(), out isBlackmail);
            Assert.True(isBlackmail);
        }

        [Fact]
        public void RelationsAreListedWithThePlayerFirst()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;
            Instructor ada = Ada();
            game.RelationshipSystem.InitializeCharacter(player);
            // A single increase by 3 appears as level 3 on the player's list and on Ada's.
            game.RelationshipSystem.IncreaseRelationshipLevel(player, ada, 3, game.RootDB.CreateAndSaveObject<PermanentDurationCondition>());

            var playersRelations = new RelationshipsAdapter().GetRelationshipDescriptionsList(player);
            var adasRelations = new RelationshipsAdapter().GetRelationshipDescriptionsList(ada);

            var withAda = playersRelations.Single(p => p.Person == ada);
            Assert.Equal("Ada Quill", withAda.Name);
            Assert.Equal(3, withAda.Level);
            Assert.Equal("Stone College", withAda.College);
            Assert.True(withAda.IsInstructor);
            // The instructor page reads her college through the Colleges statistic.
            Assert.Equal(new PersistEntity[] { withAda.CollegeValue }, game.StatisticSystem.GetEntityStatistic(ada).GetValues(StatisticKey.Colleges));
            // The player's list is sorted by name.
            Assert.Equal(playersRelations.Select(p => p.Name).OrderBy(p => p), playersRelations.Select(p => p.Name));
            // Ada's list, by contrast, puts the player first.
            Assert.True(adasRelations[0].IsPlayer);
            Assert.Equal(3, adasRelations[0].Level);
        }

        [Fact]
        public void InstructorRelationshipsStopAtTen()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;
            // An increase of 15 is capped at 10.
            game.RelationshipSystem.IncreaseRelationshipLevel(player, Ada(), 15, game.RootDB.CreateAndSaveObject<PermanentDurationCondition>());

            Assert.Equal(10, game.RelationshipSystem.GetRelationshipLevel(Ada(), player));
            // Lowering by 4 from the cap gives 6, not 11, so the 5 points above the cap were
            // dropped rather than stored.
            game.RelationshipSystem.IncreaseRelationshipLevel(player, Ada(), -4, game.RootDB.CreateAndSaveObject<PermanentDurationCondition>());
            Assert.Equal(6, game.RelationshipSystem.GetRelationshipLevel(Ada(), player));
            // A character cannot have a relationship with itself.
            Assert.Equal(SystemExecutionResult.DefaultFailure,
                game.RelationshipSystem.IncreaseRelationshipLevel(player, player, 1, game.RootDB.CreateAndSaveObject<PermanentDurationCondition>()));
        }

        [Fact]
        public void CliquesAndFamiliarsAreNamed()
        {
            RootObject game = NewGame.Create();
            Player player = game.SystemObjects.Player;

            // A character names the clique from its own names; the player's name comes back from
            // the clique name confirmation, which starts from the default (no window here).
            Character cole = Repository.GetList<Character>().Single(p => p.FirstName == "Cole");
            // Tom names the new clique, and Cole joins the same clique object.
            game.CliqueSystem.AddFriendship(Tom(), Tom(), cole, null);
            Assert.Equal("Ravens", Tom().Clique.Name);
            Assert.Same(Tom().Clique, cole.Clique);
            // Both members are removed first, so Tom is free to join the player's clique below.
            game.CliqueSystem.RemoveFriendship(Tom());
            game.CliqueSystem.RemoveFriendship(cole);
            game.CliqueSystem.AddFriendship(player, player, Tom(), null);
            Assert.Equal("MyClique", player.Clique.Name);

            // The familiar's name comes back from the familiar name confirmation, likewise.
            Familiar mittens = Repository.GetList<Familiar>().Single(p => p.Name == "Mittens");
            game.FamiliarSystem.AddFamiliar(mittens, player);
            Assert.Same(mittens, player.Familiar);
            Assert.Equal("Mittens", mittens.Name);
            Assert.Same(player, mittens.Character);
            // Adding a familiar makes its Bond fully known to the player, and the bond skill
            // starts at level 0.
            Assert.Equal(InformationLevel.Full, game.InformationSystem.GetInformationLevel(player, game.FamiliarSystem.Bond));
            Assert.Equal(0, game.FamiliarSystem.GetBondSkillLevel(mittens));
        }
    }
}
