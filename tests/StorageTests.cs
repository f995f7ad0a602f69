/*
 * Publishes a few entities into a temporary folder, using the serializer and file names the
 * publisher uses, then checks that MemoryDB reads them back. The check covers names, a flag, a
 * byte array, and one Visualization that two entities share and that must load as a single object.
 * Each test instance has its own random root under the temp path, which Dispose deletes.
 */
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
            // Recursive, so the published folders and the cache folder under _root go with it.
            Directory.Delete(_root, true);
        }

        private string Publish(string name, params PersistEntity[] entities)
        {
            string folder = Path.Combine(_root, name);
            Directory.CreateDirectory(folder);
            var info = new PublishInfo
            {
                Info = new PublishContentInfo { Guid = _officialGuid, Name = name },
                Version = new Version(1, 2, 3, 4)
            };
            CustomSerializer.Serialize(info, Path.Combine(folder, BasePublicator.InfoFileName));
            // Entities are grouped by runtime type, so here LocationType, Geas and Visualization
            // give three lists of one entity each.
            var typeObjects = entities.GroupBy(p => p.GetType()).ToDictionary(p => p.Key, p => p.ToList());
            CustomSerializer.Serialize(typeObjects, Path.Combine(folder, BasePublicator.HeaderFileName),
                Path.Combine(folder, BasePublicator.DataFileName));
            return folder;
        }

        /// <summary>
        /// Only NamedEntity subtypes get the name; other entities keep just the Guid.
        /// </summary>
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
            // A static setting, so it stays set for later tests in the same process.
            PersistentRepository.SerializeLargeObjects = true;
            var picture = Entity<Visualization>(Guid.NewGuid());
            picture.Content1024768 = new byte[] { 1, 2, 3 };
            var forest = Entity<LocationType>(Guid.NewGuid(), "Forest");
            forest.Visualization = picture;
            var geas = Entity<Geas>(Guid.NewGuid());
            geas.Visualization = picture;
            geas.IsDestroyed = true;
            // The picture is listed once but referenced by both forest and geas.
            string official = Publish("official", forest, geas, picture);

            MemoryDB db = MemoryDB.Create(Path.Combine(_root, "cache"), official);

            // Three: forest, geas and the shared picture, counted once.
            Assert.Equal(3, db.Objects.Count);
            var loadedForest = (LocationType)db.TypeObjects[typeof(LocationType)].Single();
            var loadedGeas = (Geas)db.Objects[geas.Guid];
            Assert.Equal("Forest", loadedForest.Name);
            Assert.True(loadedGeas.IsDestroyed);
            Assert.Same(loadedForest.Visualization, loadedGeas.Visualization);
            Assert.Equal(new byte[] { 1, 2, 3 }, loadedForest.Visualization.Content1024768);
        }
    }
}
