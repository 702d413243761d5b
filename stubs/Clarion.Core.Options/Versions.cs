// Stand-in for the IDE's version settings (Clarion.Core.Options), which are not available here.
// The versions live in the IDE's property store under "Versions": "Internal" holds the internal
// version, "External" one Properties per external version. Nothing is cached: every member reads
// the store (a version's number is its "CWVersion" value, its redirection file the
// "RedirectionFile" group, whose "Macros" group holds the macros).
using ICSharpCode.Core;

namespace Clarion.Core.Options
{
    public class ClarionVersion
    {
        readonly Properties properties;

        internal ClarionVersion(Properties properties)
        {
            this.properties = properties;
        }

        public int CwVersion
        {
            get { return properties.Get("CWVersion", 0); }
            set { properties.Set("CWVersion", value); }
        }

        public Properties Properties
        {
            get { return properties; }
        }

        public RedirectionVersion RedirectionFile
        {
            get { return new RedirectionVersion(properties.Get("RedirectionFile", new Properties())); }
        }
    }

    public class RedirectionVersion
    {
        readonly Properties properties;

        internal RedirectionVersion(Properties properties)
        {
            this.properties = properties;
        }

        public Properties MacroProperties
        {
            get { return properties.Get("Macros", new Properties()); }
        }
    }

    public static class Versions
    {
        static Properties Store
        {
            get { return PropertyService.Get("Versions", new Properties()); }
        }

        static Properties External
        {
            get { return Store.Get("External", new Properties()); }
        }

        /// <summary>
        /// True gives the internal version; false the first external one, or the internal one when
        /// there is none.
        /// </summary>
        public static ClarionVersion GetVersion(bool internalVersion)
        {
            string[] names = External.Elements;
            if (internalVersion || names.Length == 0)
                return new ClarionVersion(Store.Get("Internal", new Properties()));
            return GetVersion(names[0]);
        }

        public static ClarionVersion GetVersion(string name)
        {
            return new ClarionVersion(External.Get(name, new Properties()));
        }

        /// <summary>
        /// The names of the external versions; with false, the internal version's empty name too.
        /// </summary>
        public static string[] VersionList(bool externalOnly)
        {
            string[] names = External.Elements;
            if (externalOnly)
                return names;
            string[] all = new string[names.Length + 1];
            all[0] = string.Empty;
            names.CopyTo(all, 1);
            return all;
        }
    }
}
