using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ContentModel;

namespace ContentBuilder
{
    /// <summary>
    /// The entities of the official content set. Each part of the set is a private method named
    /// Add...Part in a file of its own; Build calls every one of them. An entity's Guid comes from
    /// its key, so the set is the same each time it is built.
    /// </summary>
    public partial class ContentSet
    {
        private readonly Dictionary<string, PersistEntity> _entities = new Dictionary<string, PersistEntity>();

        public IEnumerable<PersistEntity> Entities
        {
            get { return _entities.Values; }
        }

        public static ContentSet Build()
        {
            var set = new ContentSet();
            var parts = typeof(ContentSet).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(p => p.Name.StartsWith("Add") && p.Name.EndsWith("Part") && p.GetParameters().Length == 0)
                .OrderBy(p => p.Name, StringComparer.Ordinal);
            foreach (MethodInfo part in parts)
            {
                part.Invoke(set, null);
            }
            return set;
        }

        /// <summary>
        /// Adds an entity under a key that no other entity of the set has.
        /// </summary>
        public T Add<T>(string key, Action<T> init) where T : PersistEntity, new()
        {
            var entity = new T { Guid = GuidOf(key) };
            _entities.Add(key, entity);
            if (init != null)
            {
                init(entity);
            }
            return entity;
        }

        public T Get<T>(string key) where T : PersistEntity
        {
            return (T)_entities[key];
        }

        public static Guid GuidOf(string key)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("Telmero.OfficialContent." + key)));
            }
        }
    }
}
