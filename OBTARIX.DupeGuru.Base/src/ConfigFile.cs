/*
 * Defines System.Configuration types that save column widths and a list of recent directories in
 * an application config file. When a section is read, each collection creates its own element type
 * for every entry and keys it by that element's Index or Path. The collections wrap the base
 * storage with typed indexing, lookup, add and clear. Elements keep their values in the
 * ConfigurationElement property bag under their attribute names.
 */
using System;
using System.Configuration;

namespace OBTARIX.DupeGuru.Base
{
    public class ColumnsCollection : ConfigurationElementCollection
    {
        public ColumnsCollection() { }

        public override ConfigurationElementCollectionType CollectionType
        {
            // AddRemoveClearMap lets the XML for this collection use add, remove and clear
            // entries.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ColumnElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // The map is keyed by the column's Index, so entries are told apart by Index rather
            // than by position.
            return ((ColumnElement)element).Index;
        }

        public ColumnElement this[int index]
        {
            // The int argument is a position in the collection, not the Index key: this[0] returns
            // the first stored element even if its Index is 5.
            get { return (ColumnElement)BaseGet(index);}
        }

        public int IndexOf(ColumnElement column)
        {
            return BaseIndexOf(column);
        }

        public void Add(ColumnElement column)
        {
            BaseAdd(column);
        }

        public void Clear()
        {
            BaseClear();
        }
    }

    public class RecentDirectoryCollection : ConfigurationElementCollection
    {
        public RecentDirectoryCollection() { }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new RecentDirectoryElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Recent directories are keyed by their exact Path text.
            return ((RecentDirectoryElement)element).Path;
        }

        public RecentDirectoryElement this[int index]
        {
            get { return (RecentDirectoryElement)BaseGet(index); }
        }

        public int IndexOf(RecentDirectoryElement directory)
        {
            return BaseIndexOf(directory);
        }

        public void Add(RecentDirectoryElement directory)
        {
            BaseAdd(directory);
        }

        public void Clear()
        {
            BaseClear();
        }
    }

    public class ColumnElement : ConfigurationElement
    {
        public ColumnElement() { }
        public ColumnElement(Int32 index, Int32 width)
        {
            Index = index;
            Width = width;
        }

        /// <summary>
        /// Because Index is marked as required, a column entry in the file without this attribute
        /// makes loading fail.
        /// </summary>
        [ConfigurationPropertyAttribute("Index", IsKey = true, IsRequired = true)]
        public Int32 Index
        {
            get { return (Int32)this["Index"]; }
            set { this["Index"] = value; }
        }
        /// <summary>
        /// When the Width attribute is absent, the width falls back to 100.
        /// </summary>
        [ConfigurationPropertyAttribute("Width", DefaultValue = 100)]
        public Int32 Width
        {
            get { return (Int32)this["Width"]; }
            set { this["Width"] = value; }
        }
    }

    public class RecentDirectoryElement : ConfigurationElement
    {
        public RecentDirectoryElement() { }
        public RecentDirectoryElement(String path)
        {
            Path = path;
        }

        /// <summary>
        /// Path is both the key and a required attribute, so every recent directory entry must
        /// carry one.
        /// </summary>
        [ConfigurationPropertyAttribute("Path", IsKey = true, IsRequired = true)]
        public String Path
        {
            get { return (String)this["Path"]; }
            set { this["Path"] = value; }
        }
    }
}
