using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// The versions of the assemblies loaded when it was made, by assembly name; it is saved into
    /// every save game so that a load knows which GameLogic wrote it.
    /// </summary>
    [Serializable]
    public class Manifest
    {
        public Manifest()
        {
            Assemblies = new Dictionary<string, Version>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var name = assembly.GetName();
                Assemblies[name.Name] = name.Version;
            }
        }

        public Dictionary<string, Version> Assemblies { get; private set; }
    }
}
