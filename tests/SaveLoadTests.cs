/*
 * Each test saves a game through RepositorySerializer, reads it back through GameCache's listing,
 * and checks what loading restores. Save writes NAME.ams and then looks the save up by name in the
 * listing, and Load asks for the step count before LoadGame, in the same order the windows use.
 * The round-trip test changes the player, the clock, the inventory and a scheduled pheme, then
 * plays on after saving, so only the saved state can pass its checks. The other tests cover
 * overwriting, skipping a damaged file, deleting, and refusing a save made from unknown content.
 */
using System;
using System.IO;
using System.Linq;
using ContentModel;
using RepositoryCache;
using Telmero.DateAndTime;
using Telmero.Storage;
using Telmero.Wrappers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Save and load as SaveWindow and LoadWindow/LoadGameControl run them: RepositorySerializer
    /// SaveGame into an .ams in the user's data folder, GameCache.GetSavedGames to list it, then
    /// GetLoadStepsCount and LoadGame.
    /// </summary>
    public class SaveLoadTests
    {
        /// <summary>
        /// All three tests save under this one name; xUnit runs the tests of one class one after
        /// another, so they do not overwrite each other's save while running.
        /// </summary>
        private const string SaveName = "SaveLoadTests";

        private static GameInfo Save(string name)
        {
            var serializer = new RepositorySerializer();
            // The step count is requested before SaveGame in the windows' order; its value is not
            // used here.
            serializer.GetSaveStepsCount();
            serializer.SaveGame(name + ".ams", name, "test save");
            // Single fails on no match or on two matches, so this also checks that the new save is
            // listed exactly once.
            return new GameCache().GetSavedGames().Single(p => p.Name == name);
        }

        private static void Load(GameInfo info)
        {
            var serializer = new RepositorySerializer();
            serializer.GetLoadStepsCount(info);
            serializer.LoadGame(info);
        }

        [Fact]
        public void SavedGameIsListedAndLoadsBackAsItWas()
        {
            NewGame.Create();
            Player player = Repository.Game.SystemObjects.Player;
            player.FirstName = "Saved";
            player.Glory = 7;
            // Two phases on, so the saved time differs from the time a new game starts at.
            Repository.Game.DateAndTimeSystem.IncreaseCurrentPhase();
            Repository.Game.DateAndTimeSystem.IncreaseCurrentPhase();
            GeneralTime savedTime = new GeneralTime(Repository.Game.DateAndTimeSystem.CurrentDateTime);
            // A game object made during play, held by its system.
            Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(player);
            // An extra pheme attached to tomorrow's spell.
            var slot = Repository.Game.ActionScheduler.GetDaySchedule(player, Repository.Game.NowDateTime.AddDays(1)).EveningAction;
            var cast = WrapperProvider.WrapActionBaseEntity<SpecialActionUseAbilitySpellEx>(player, Repository.Game.ActionSystem.SpecialCastSpell, false);
            cast.UseEntityWrapper = WrapperProvider.WrapActionBaseEntity<SpellEx>(player, Repository.GetList<Spell>().First(), false);
            slot.AddAdditionalPheme(cast, Repository.GetList<Pheme>().First());

            // Taken before saving; after loading, the next new object is expected to get the id
            // one below this value.
            long savedSequence = Repository.Game.RootDB.IdSequence;

            GameInfo info = Save(SaveName);
            Assert.Equal(Path.Combine(new GameEnvironment().UserDataLocation, SaveName + ".ams"), info.Location);
            Assert.Equal("test save", info.Description);

            // Play on after saving; loading must bring back the saved state.
            player.Glory = 0;
            // This phase change comes after the save, so it must not survive the load.
            Repository.Game.DateAndTimeSystem.IncreaseCurrentPhase();

            Load(info);

            GeneralTime loadedTime = Repository.Game.DateAndTimeSystem.CurrentDateTime;
            Assert.Equal(savedTime.Year, loadedTime.Year);
            Assert.Equal(savedTime.Date.Guid, loadedTime.Date.Guid);
            Assert.Equal(savedTime.Phase, loadedTime.Phase);
            Assert.Equal(savedTime.Tick, loadedTime.Tick);

            Player loaded = Repository.Game.SystemObjects.Player;
            // Loading builds new objects: the player is a different instance that keeps the same
            // Guid.
            Assert.NotSame(player, loaded);
            Assert.Equal(player.Guid, loaded.Guid);
            Assert.Equal("Saved", loaded.FirstName);
            Assert.Equal(7, loaded.Glory);
            // The repository's lookup by Guid must return the loaded instance, not the one from
            // before the load.
            Assert.Same(loaded, Repository.GetObject(loaded.Guid));

            Telmero.Inventory.Inventory loadedInventory = Repository.Game.InventorySystem.GetInventory(loaded);
            Assert.Equal(inventory.Guid, loadedInventory.Guid);
            Assert.Same(loaded, loadedInventory.Owner);
            Assert.Same(loadedInventory, Repository.GetObject(inventory.Guid));
            // The schedule slot is found again by its Guid, and the one extra pheme added before
            // saving must still be on it.
            Assert.Single(((Telmero.Scheduler.ActionSchedulerItem)Repository.GetObject(slot.Guid)).AdditionalPhemes);

            // Ids go on from the saved sequence, so new objects never take a saved object's id.
            Assert.Equal(savedSequence - 1, Repository.Game.RootDB.CreateObject<Player>().Id);
        }

        [Fact]
        public void SaveIsOverwrittenListedPastADamagedFileAndDeleted()
        {
            NewGame.Create();
            Save(SaveName);
            // Overwrite as SaveWindow does it: the listed save's own location and name.
            GameInfo listed = new GameCache().GetSavedGames().Single(p => p.Name == SaveName);
            var serializer = new RepositorySerializer();
            serializer.GetSaveStepsCount();
            serializer.SaveGame(listed.Location, listed.Name, "overwritten");
            // Single also proves the overwrite replaced the entry and did not add a second save
            // with the same name.
            GameInfo info = new GameCache().GetSavedGames().Single(p => p.Name == SaveName);
            Assert.Equal("overwritten", info.Description);

            string damaged = Path.Combine(new GameEnvironment().UserDataLocation, "SaveLoadTestsDamaged.ams");
            // The file has the save extension but holds no saved game, so the listing must skip it
            // without throwing.
            File.WriteAllText(damaged, "not a saved game");
            try
            {
                GameInfo[] saves = new GameCache().GetSavedGames();
                Assert.Contains(saves, p => p.Name == SaveName);
                Assert.DoesNotContain(saves, p => p.Location == damaged);
            }
            finally
            {
                // Removed in finally so a failed assert cannot leave the file to show up in later
                // listings.
                File.Delete(damaged);
            }

            // Delete as SaveWindow and LoadWindow do it.
            new RepositorySerializer().DeleteGame(info);
            Assert.False(File.Exists(info.Location));
            Assert.DoesNotContain(new GameCache().GetSavedGames(), p => p.Name == SaveName);
        }

        [Fact]
        public void SaveOfOtherContentIsRefused()
        {
            NewGame.Create();
            GameInfo info = Save(SaveName);
            // A save made from content that is neither cached nor shipped.
            info.OfficialContentGuid = Guid.NewGuid().ToString();

            var serializer = new RepositorySerializer();
            // The step count is still given for the altered info; the refusal comes from LoadGame.
            serializer.GetLoadStepsCount(info);
            // Assert.Throws matches the exact type, so the error must be a plain Exception and not
            // a subclass.
            Exception refused = Assert.Throws<Exception>(() => serializer.LoadGame(info));
            Assert.Equal("Impossible to load game. Official content not found.", refused.Message);
        }
    }
}
