using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Common
{
    public class SystemVariables
    {
        protected static string GetValue(string key)
        {
            lock (monitor)
            {
                // A missing key yields null, which the getters treat as not set.
                return (string)valueHash[key];
            }
        }
        protected static void SetValue(string key, string value)
        {
            lock (monitor)
            {
                valueHash[key] = value;
            }
        }

        private static readonly object monitor = new Object();
        private static Hashtable valueHash = new Hashtable();

        private static Manifest _manifest = null;
        public static Manifest Manifest
        {
            get
            {
                lock (monitor)
                {
                    // Created on first access; later reads return the same instance.
                    if (_manifest == null)
                    {
                        _manifest = new Manifest();
                    }
                }
                return _manifest;
            }
        }

        public static String AppName
        {
            get
            {
                String value = GetValue("AppName");
                if (value != null)
                {
                    return value;
                }
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    assembly = Assembly.GetExecutingAssembly();
                }
                // The simple assembly name, for example MyApp for MyApp.exe; Logger and
                // AppDataPath build folder and file names from it.
                value = assembly.GetName().Name;
                SetValue("AppName", value);
                return value;
            }
            set 
            { 
                SetValue("AppName", value);
            }
        }

        public static String AppDisplayName
        {
            get
            {
                String value = GetValue("AppDisplayName");
                if (value != null)
                {
                    return value;
                }
                // Not stored, so a later AppName change shows through until a display name is set.
                return AppName;
            }
            set
            {
                SetValue("AppDisplayName", value);
            }
        }

        public static Version AppVersion
        {
            get
            {
                String value = GetValue("AppVersion");
                if (value != null)
                {
                    // The stored string is parsed into a new Version on every read.
                    return new Version(value);
                }
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    assembly = Assembly.GetExecutingAssembly();
                }

                // Not stored, so every read asks the assembly again.
                return assembly.GetName().Version;
            }

            set
            {
                SetValue("AppVersion", value.ToString());
            }
        }

        private static Version _gameLogicVersion = null;

        public static Version GameLogicVersion
        {
            get
            {
                lock (monitor)
                {
                    // cache
                    if (_gameLogicVersion == null)
                    {
                        // First throws InvalidOperationException when no assembly named GameLogic
                        // is loaded; nothing is cached then, so a later read tries again.
                        _gameLogicVersion = (from p in AppDomain.CurrentDomain.GetAssemblies()
                                             where p.GetName().Name == "GameLogic"
                                             select p).First().GetName().Version;
                    }
                }
                    return _gameLogicVersion;
            }
        }

        public static String AppCopyright
        {
            get
            {
                String value = GetValue("AppCopyright");
                if (value != null)
                {
                    return value;
                }

                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    assembly = Assembly.GetExecutingAssembly();
                }

                foreach (Object o in assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false))
                {
                    AssemblyCopyrightAttribute clientCopyrightAttr = (AssemblyCopyrightAttribute)o;
                    value = clientCopyrightAttr.Copyright;
                    break;
                }

                if (value == null)
                {
                    value = String.Empty;
                }
                SetValue("AppCopyright", value);
                return value;
            }
        }

        public static String AppPath
        {
            get
            {
                String value = GetValue("AppPath");
                if (value != null)
                {
                    return value;
                }
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    // When BaseDirectory ends with a separator, GetDirectoryName returns that
                    // folder itself, for example C:\App\ gives C:\App.
                    value = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
                }
                else
                {
                    // Folder holding the entry assembly's file.
                    value = Path.GetDirectoryName(assembly.Location);                    
                }
                SetValue("AppPath", value);
                return value;
            }
        }

        public static String AppDataPath
        {
            get
            {
                String value = GetValue("AppDataPath");
                if (value != null)
                {
                    return value;
                }
                value = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);

                // Only UnauthorizedAccessException falls back to AppPath, and only that result is
                // stored. On success nothing is stored, so the existence check runs on every read,
                // and other IO errors propagate to the caller.
                try
                {
                    if (!Directory.Exists(value))
                    {
                        Directory.CreateDirectory(value);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    value = AppPath;
                    SetValue("AppDataPath", value);
                }
                return value;
            }
        }

        public static AppConfiguration AppConfiguration
        {
            get
            {
                // Builds a new AppConfiguration on every access.
                return new AppConfiguration();
            }
        }
    }
}
