using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentModel;
using Storage.DB;
using Storage.Publish;
using Xunit;

namespace Tests
{
    public class StorageTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Guid _officialGuid = Guid.NewGuid();

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string Publish(string name, Guid? modGuid, params PersistEntity[] entities)
        {
            string folder = Path.Combine(_root, name);
            Directory.CreateDirectory(folder);
            var info = new PublishInfo
            {
                Info = new PublishContentInfo { Guid = _officialGuid, Name = name },
                Version = new Version(1, 2, 3, 4)
            };
            if (modGuid != null)
            {
                info.Info.ModInfo = new ModInfo { Guid = modGuid.Value, Name = name, Author = "tests" };
            }
            CustomSerializer.Serialize(info, Path.Combine(folder, BasePublicator.InfoFileName));
            var typeObjects = entities.GroupBy(p => p.GetType()).ToDictionary(p => p.Key, p => p.ToList());
            CustomSerializer.Serialize(typeObjects, Path.Combine(folder, BasePublicator.HeaderFileName),
                Path.Combine(folder, BasePublicator.DataFileName));
            return folder;
        }

        private static T Entity<T>(Guid guid, string name = null) where T : PersistEntity, new()
        {
            var entity = new T { Guid = guid };
            var named = entity as NamedEntity;
            if (named != null)
            {
                named.Name = name;
            }
            return entity;
        }

        [Fact]
        public void MemoryDbReadsPublishedContentWithSharedReferences()
        {
            PersistentRepository.SerializeLargeObjects = true;
            var picture = Entity<Visualization>(Guid.NewGuid());
            picture.Content1024768 = new byte[] { 1, 2, 3 };
            var forest = Entity<LocationType>(Guid.NewGuid(), "Forest");
            forest.Visualization = picture;
            var geas = Entity<Geas>(Guid.NewGuid());
            geas.Visualization = picture;
            geas.IsDestroyed = true;
            string official = Publish("official", null, forest, geas, picture);

            MemoryDB db = MemoryDB.Create(Path.Combine(_root, "cache"), official);

            Assert.Equal(3, db.Objects.Count);
            var loadedForest = (LocationType)db.TypeObjects[typeof(LocationType)].Single();
            var loadedGeas = (Geas)db.Objects[geas.Guid];
            Assert.Equal("Forest", loadedForest.Name);
            Assert.True(loadedGeas.IsDestroyed);
            Assert.Same(loadedForest.Visualization, loadedGeas.Visualization);
            Assert.Equal(new byte[] { 1, 2, 3 }, loadedForest.Visualization.Content1024768);
        }

        [Fact]
        public void ModsMergeOverTheOfficialContentByGuid()
        {
            PersistentRepository.SerializeLargeObjects = false;
            var forest = Entity<LocationType>(Guid.NewGuid(), "Forest");
            var river = Entity<LocationType>(Guid.NewGuid(), "River");
            string official = Publish("official", null, forest, river);
            string mod = Publish("mod", Guid.NewGuid(), Entity<LocationType>(forest.Guid, "Dark Forest"),
                Entity<CliqueName>(Guid.NewGuid(), "Ravens"));

            MemoryDB db = MemoryDB.Create(Path.Combine(_root, "cache"), official, mod);

            var names = db.TypeObjects.Values.SelectMany(p => p).Cast<NamedEntity>().Select(p => p.Name).OrderBy(p => p);
            Assert.Equal(new[] { "Dark Forest", "Ravens", "River" }, names);
            Assert.Equal("Dark Forest", ((NamedEntity)db.Objects[forest.Guid]).Name);

            var otherOfficial = new PublishInfo { Info = new PublishContentInfo { Guid = Guid.NewGuid() } };
            CustomSerializer.Serialize(otherOfficial, Path.Combine(mod, BasePublicator.InfoFileName));
            Assert.Throws<ArgumentException>(() => MemoryDB.Create(Path.Combine(_root, "cache"), official, mod));
        }
    }
}
