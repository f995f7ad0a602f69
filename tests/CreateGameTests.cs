/*
 * Builds games from the official content, then publishes a small mod into the Mods folder and
 * builds a game with it in the create-game screen's order. PublishMod writes and zips the package
 * and reruns GCC's static setup; GameCache lists the mod, RepositorySerializer merges it while
 * reporting steps, and RemoveMod deletes the package, GCC's copy and the game cache in a finally
 * block. A mod on the game's own base content is merged; one claiming another base is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using ContentModel;
using RepositoryCache;
using Storage.Publish;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    public class CreateGameTests
    {
        [Fact]
        public void NewGameIsBuiltFromTheOfficialContent()
        {
            RootObject game = NewGame.Create();

            Assert.NotNull(game.DateAndTimeSystem.CurrentDateTime);
            // The content's calendar is expected to hold 360 DateAM entries, and the music list a
            // track named Silence.
            Assert.Equal(360, Repository.GetList<DateAM>().Count);
            Assert.Contains(Repository.GetList<Music>(), p => p.Name == "Silence");
        }

        /// <summary>
        /// A fixed mod Guid lets RemoveMod find GCC's copy, whose folder name ends with it.
        /// </summary>
        private static readonly Guid ModGuid = new Guid("6d0f3c8e-2a41-4b57-9e0a-5c1f7b2d9a10");

        /// <summary>
        /// Publishes a mod package (info, header and data, zipped as the game's mods are) built on
        /// the official content with the given Guid, holding the given entities, into the Mods
        /// folder, then lets GCC cache it as at the game's start (GCC caches the mods once, when
        /// they are first listed, which an earlier game of this run has done).
        /// </summary>
        private static string PublishMod(string name, Guid officialGuid, params PersistEntity[] entities)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // String caching is turned off before serializing, as the content builder does when it
            // publishes.
            PersistentRepository.UseStringCache = false;
            CustomSerializer.Serialize(entities.GroupBy(p => p.GetType()).ToDictionary(p => p.Key, p => p.ToList()),
                Path.Combine(folder, BasePublicator.HeaderFileName), Path.Combine(folder, BasePublicator.DataFileName));
            // The info's Guid names the official content the mod is built on; the refusal test
            // passes a random one here.
            CustomSerializer.Serialize(new PublishInfo
            {
                Info = new PublishContentInfo { Guid = officialGuid, Name = "Telmero", ModInfo = new ModInfo { Guid = ModGuid, Name = name, Author = "Tests" } },
                Version = new Version(1, 0),
                ObjectsCount = entities.Length
            }, Path.Combine(folder, BasePublicator.InfoFileName));

            string mods = new GameEnvironment().ModsLocation;
            Directory.CreateDirectory(mods);
            string package = Path.Combine(mods, name + ".mdm");
            // The temp folder is zipped into a .mdm file in the Mods folder and then deleted, so
            // only the package stays.
            new ZipPackage().PackFolder(package, folder);
            Directory.Delete(folder, true);
            // Invoking the type initializer runs GCC's static constructor again on the already
            // loaded type.
            typeof(GCC).TypeInitializer.Invoke(null, null);
            return package;
        }

        /// <summary>
        /// Removes the package, GCC's copy of it and the game cache built with it, so that the next
        /// run merges the mod again.
        /// </summary>
        private static void RemoveMod(string package, GameInfo gameInfo)
        {
            string mods = Path.GetDirectoryName(package);
            File.Delete(package);
            foreach (string cached in Directory.GetDirectories(Path.Combine(mods, "GCC"), "*." + ModGuid))
            {
                Directory.Delete(cached, true);
            }
            // Only a non-empty cache path is deleted; Directory.Delete throws on an empty one.
            string cache = new GameCache().GetCachePath(gameInfo);
            if (cache.Length > 0)
            {
                Directory.Delete(cache, true);
            }
        }

        [Fact]
        public void AModIsMergedOverTheOfficialContent()
        {
            NewGame.Create();
            Guid officialGuid = new Guid(Repository.Game.Info.OfficialContentGuid);
            DateAM first = Repository.GetList<DateAM>().Single(p => p.Order == 0);
            // The changed day keeps the first day's Guid and fields except DayName, so merging
            // should replace that day rather than add one.
            var changed = new DateAM { Guid = first.Guid, Month = first.Month, Day = first.Day, DayOfWeek = first.DayOfWeek, Order = 0, DayName = "New Year", ShortMonth = first.ShortMonth };
            // A fresh Guid makes this background a new entity to be added.
            var added = new BackgroundType { Guid = Guid.NewGuid(), Name = "Childhood" };
            string package = PublishMod("TestMod", officialGuid, changed, added);
            var gameInfo = new GameInfo { OfficialContentGuid = officialGuid.ToString() };
            try
            {
                // As the create-game screen: the mod list, the checked mod, the step count, then
                // the game built with its progress reported.
                GameModInfo mod = new GameCache().GetAvaliableModList().Single(p => p.Info.Info.ModInfo.Guid == ModGuid);
                gameInfo.ModsInfo.Mods.Add(mod);
                gameInfo.ModGuids.Add(ModGuid);
                var creator = new RepositorySerializer(new[] { mod });
                // GetCreationStepsCount is called before CreateGame, in the screen's order.
                int steps = creator.GetCreationStepsCount();
                int reported = 0;
                creator.StepCompleted += (sender, e) => reported++;
                creator.CreateGame();

                Assert.True(reported > 0 && steps > 0, reported + " of " + steps);
                Assert.Equal(new[] { ModGuid }, Repository.Game.Info.ModGuids);
                Assert.Equal("New Year", Repository.GetList<DateAM>().Single(p => p.Order == 0).DayName);
                // Still 360 days: the mod's day replaced the official one instead of being added
                // beside it.
                Assert.Equal(360, Repository.GetList<DateAM>().Count);
                Assert.Contains(Repository.Game.CharacterCreationSystem.GetBackgroundTypes(), p => p.Name == "Childhood");
                // Official entities the mod does not touch, such as Silence, survive the merge.
                Assert.Contains(Repository.GetList<Music>(), p => p.Name == "Silence");
            }
            finally
            {
                // Cleanup runs even when an assertion fails, so a leftover package can't leak into
                // later tests.
                RemoveMod(package, gameInfo);
            }
        }

        [Fact]
        public void AModBuiltOnOtherContentIsRefused()
        {
            NewGame.Create();
            var gameInfo = new GameInfo { OfficialContentGuid = Repository.Game.Info.OfficialContentGuid };
            // A random base Guid means the mod was built on content other than the game's.
            string package = PublishMod("OtherMod", Guid.NewGuid(), new BackgroundType { Guid = Guid.NewGuid(), Name = "Childhood" });
            try
            {
                GameModInfo mod = new GameCache().GetAvaliableModList().Single(p => p.Info.Info.ModInfo.Guid == ModGuid);
                gameInfo.ModsInfo.Mods.Add(mod);
                gameInfo.ModGuids.Add(ModGuid);
                var creator = new RepositorySerializer(new[] { mod });
                creator.GetCreationStepsCount();

                // The mismatch is caught when the game is built, not when the mod is listed.
                Assert.Throws<ArgumentException>(() => creator.CreateGame());
            }
            finally
            {
                RemoveMod(package, gameInfo);
            }
        }
    }
}
