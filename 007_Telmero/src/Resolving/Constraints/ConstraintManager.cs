/*
 * Loads restriction and entity-constraint definitions once, from two XML manifest resources, into
 * static dictionaries keyed by restriction id and by entity type. Lookups return null for unknown
 * keys. Loading runs in the static constructor, restrictions before constraints. Any exception is
 * written to the console and swallowed, so a failure leaves the dictionaries empty or partly
 * filled instead of stopping the type from loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Telmero.Resolving.Strategy;

namespace Telmero.Resolving.Constraints
{
    public static class ConstraintManager
    {
        private static Dictionary<Type, EntityConstraint> _constraints;
        private static Dictionary<int, Restriction> _restrinctions;
        static ConstraintManager()
        {
            _constraints = new Dictionary<Type, EntityConstraint>();
            _restrinctions = new Dictionary<int, Restriction>();
            try
            {
                Initialize();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// This returns null for a type with no constraint, which is every type if loading failed
        /// before the constraints were read.
        /// </summary>
        public static EntityConstraint GetEntityConstraint(Type entityType)
        {
            EntityConstraint entityConstraint;
            if (_constraints.TryGetValue(entityType, out entityConstraint))
            {
                return entityConstraint;
            }

            return null;
        }

        public static Restriction GetRestriction(int id)
        {
            Restriction restriction;
            if (_restrinctions.TryGetValue(id, out restriction))
            {
                return restriction;
            }

            return null;
        }

        private static void Initialize()
        {
            InitializeRestrinctions();
            InitializeConstraints();
        }

        private static void InitializeConstraints()
        {
            Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream("Telmero.Resolving.Constraints.constraints.xml");

            XDocument doc = XDocument.Load(System.Xml.XmlReader.Create(stream));
            // Each entity element at any depth becomes one EntityConstraint, and a later element
            // with the same EntityType overwrites the earlier one.
            foreach (var element in doc.Root.Descendants("entity"))
            {
                var constraint = new EntityConstraint(element);
                _constraints[constraint.EntityType] = constraint;
            }
        }

        private static void InitializeRestrinctions()
        {
            Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream("Telmero.Resolving.Constraints.Restrictions.xml");

            XDocument doc = XDocument.Load(System.Xml.XmlReader.Create(stream));
            // Restrictions are keyed by their id attribute, and a duplicate id keeps the last one
            // read.
            foreach (var element in doc.Root.Descendants("restriction"))
            {
                var constraint = new Restriction(element);
                _restrinctions[constraint.Id] = constraint;
            }
        }
    }
}
