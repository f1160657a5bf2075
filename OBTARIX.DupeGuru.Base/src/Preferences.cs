/*
 * Holds the app's settings (filter hardness, column widths and recent folders) in memory, and maps
 * them to and from a "main" section of an XML config file named after the app. Load first resets
 * the values to their defaults and then, if the file exists, copies the section's values over
 * them. Save opens the same file, rewrites the section from the in-memory values and writes the
 * file back. MainSection is the typed view of that section, and the virtual _newMainSection,
 * _loadMainSection and _saveMainSection methods let a subclass use a richer section.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace OBTARIX.DupeGuru.Base
{
    /// <summary>
    /// Each property reads and writes the base class's value store by its attribute name, so the
    /// name in the attribute and the name in the indexer must match.
    /// </summary>
    public class MainSection : ConfigurationSection
    {
        /// <summary>
        /// When the file has no FilterHardness attribute, the value reads as 80, the same value
        /// that ResetToDefault sets.
        /// </summary>
        [ConfigurationPropertyAttribute("FilterHardness", DefaultValue = 80)]
        public int FilterHardness
        {
            get { return (int)this["FilterHardness"]; }
            set { this["FilterHardness"] = value; }
        }
        [ConfigurationPropertyAttribute("Columns")]
        public ColumnsCollection Columns
        {
            get { return (ColumnsCollection)this["Columns"]; }
        }
        [ConfigurationPropertyAttribute("RecentDirectories")]
        public RecentDirectoryCollection RecentDirectories
        {
            get { return (RecentDirectoryCollection)this["RecentDirectories"]; }
        }
    }

    /// <summary>
    /// Kept in the file "appName.config" of the app data folder, in the section "main".
    /// </summary>
    public class Preferences
    {
        private Int32 _recentDirectoryCount;
        private String _appData;
        private String _configPath;
        /// <summary>
        /// This is null until ResetColumnsToDefault runs, and _loadMainSection indexes into it, so
        /// Load must reset it before reading the file.
        /// </summary>
        public List<Int32> ColumnWidths;
        public Int32 FilterHardness;
        public List<String> RecentDirectories = new List<String>();

        public Preferences(Int32 recentDirectoryCount, String appName, String appData)
        {
            _recentDirectoryCount = recentDirectoryCount;
            _appData = appData;
            _configPath = Path.Combine(appData, appName + ".config");
        }

        public virtual void ResetColumnsToDefault()
        {
            // Nine equal widths, one per results column; widths loaded from the file overwrite
            // these by index.
            ColumnWidths = new List<Int32>(new Int32[] { 100, 100, 100, 100, 100, 100, 100, 100, 100 });
        }
        public virtual void ResetToDefault()
        {
            FilterHardness = 80;
        }

        /// <summary>
        /// The newest first; the oldest goes past the count given to the constructor.
        /// </summary>
        public void AddRecentDirectory(String path)
        {
            RecentDirectories.Remove(path);
            RecentDirectories.Insert(0, path);
            // Example with a count of 3: [a, b, c] plus d becomes [d, a, b, c], and then index 3
            // drops c. Adding b instead gives [b, a, c], with nothing dropped. With a count of 0,
            // the new entry is removed at once.
            if (RecentDirectories.Count > _recentDirectoryCount)
                RecentDirectories.RemoveAt(_recentDirectoryCount);
        }

        private Configuration _OpenConfig()
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = _configPath;
            // ConfigurationUserLevel.None opens the mapped file itself rather than any per-user
            // file.
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Starts from the defaults, so that a missing file or entry leaves them.
        /// </summary>
        public void Load()
        {
            ResetColumnsToDefault();
            ResetToDefault();
            // RecentDirectories is not reset, so without a file it keeps whatever it held.
            if (File.Exists(_configPath))
                _loadMainSection(_OpenConfig());
        }

        public void Save()
        {
            // The folder must exist before conf.Save can write the file into it.
            System.IO.Directory.CreateDirectory(_appData);
            Configuration conf = _OpenConfig();
            _saveMainSection(conf);
            conf.Save();
        }

        protected virtual MainSection _newMainSection()
        {
            return new MainSection();
        }

        protected virtual void _loadMainSection(Configuration conf)
        {
            MainSection ms = (MainSection)conf.Sections["main"];
            FilterHardness = ms.FilterHardness;
            for (Int32 i = 0; i < ms.Columns.Count; i++)
            {
                ColumnElement column = ms.Columns[i];
                // Indices past the default list are skipped, and widths that are not in the file
                // keep their defaults.
                if (column.Index < ColumnWidths.Count)
                    ColumnWidths[column.Index] = column.Width;
            }
            // The stored list replaces the current one as it is, with no trimming to the
            // recent-directory count.
            RecentDirectories.Clear();
            for (Int32 i = 0; i < ms.RecentDirectories.Count; i++)
            {
                RecentDirectories.Add(ms.RecentDirectories[i].Path);
            }
        }

        /// <summary>
        /// Adds the section from _newMainSection when the file has none yet.
        /// </summary>
        protected virtual void _saveMainSection(Configuration conf)
        {
            if (conf.Sections["main"] == null)
                conf.Sections.Add("main", _newMainSection());
            MainSection ms = (MainSection)conf.Sections["main"];
            ms.FilterHardness = FilterHardness;
            // Clearing first makes the saved elements exactly the current widths, each tagged with
            // its position i.
            ms.Columns.Clear();
            for (Int32 i = 0; i < ColumnWidths.Count; i++)
            {
                ms.Columns.Add(new ColumnElement(i, ColumnWidths[i]));
            }
            ms.RecentDirectories.Clear();
            foreach (String path in RecentDirectories)
            {
                ms.RecentDirectories.Add(new RecentDirectoryElement(path));
            }
        }
    }
}
