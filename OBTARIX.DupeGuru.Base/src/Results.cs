/*
 * Wraps the Python scan results in C# objects for display and marking. Results keeps two
 * dictionaries so each Python file or group object maps to a single DuplicateFile or
 * DuplicateGroup, which lets reference comparisons and cached fields stay consistent. The flat
 * list, the group list and each group's members are built lazily. They are cleared after calls
 * that change membership, order or the reference file in Python. DuplicateFile caches its display
 * data and marked state and routes marking through Global.App.Results. Each Python access runs
 * between a _Lock and _Unlock pair on the wrapper that makes the call.
 */
using System;
using System.Collections.Generic;
using Python.Runtime;
using System.Runtime.CompilerServices;
using HS.Controls.Tree.Base;

namespace OBTARIX.DupeGuru.Base
{
    /// <summary>
    /// Carries the wrapper that Results._GetDupe has just created to CreateDuplicate handlers.
    /// </summary>
    public class DuplicateFileEventArgs:EventArgs
    {
        private DuplicateFile _duplicateFile;

        public DuplicateFileEventArgs(DuplicateFile duplicateFile)
        {
            _duplicateFile = duplicateFile;
        }
        public DuplicateFile DuplicateFile
        {
            get {return _duplicateFile;}
        }
    }
    public class Py
    {
        /// <summary>
        /// Kept per wrapper instance; an _Unlock with no matching _Lock makes Pop throw
        /// InvalidOperationException on the empty stack.
        /// </summary>
        private Stack<Python.Runtime.Py.GILState> _gil = new Stack<Python.Runtime.Py.GILState>();
        /// <summary>
        /// Public so Results can pass a file's Python object to its own Python methods and use it
        /// as a dictionary key.
        /// </summary>
        public PyObject _py;

        public Py(PyObject pyRef)
        {
            _py=pyRef;
        }
        /// <summary>
        /// Keeps one lock state per call, so nested locking on the same wrapper is released in
        /// order; pair each _Lock with one _Unlock.
        /// </summary>
        protected void _Lock()
        {
            _gil.Push(Python.Runtime.Py.GIL());
        }
        protected void _Unlock()
        {
            _gil.Pop().Dispose();
        }
    }
    /// <summary>
    /// Represents one file in a duplicate group, holding its Python object and its group. Display
    /// data, the marked state and the is_ref flag are cached here, while the path is read from
    /// Python on every access.
    /// </summary>
    public class DuplicateFile:Py
    {
        private List<String> _data_normal;
        private List<String> _data_delta;
        private DuplicateGroup _group;
        /// <summary>
        /// Indefinite means not yet read; the Marked getter fills it and InvalidateMarkingCache
        /// resets it.
        /// </summary>
        private CheckState _marked_state=CheckState.Indefinite;
        /// <summary>
        /// Set to -1 while unread, then holds the Python is_ref value.
        /// </summary>
        private Int32 _isRef=-1;
        public event EventHandler MarkStatusChanged;

        public DuplicateFile(DuplicateGroup group, PyObject pyRef):base(pyRef)
        {
            _group = group;
        }
        public DuplicateGroup Group
        {
            get { return _group; }
        }
        public Boolean IsReference
        {
            // Reference comparison, which works because _GetDupe returns the same wrapper for the
            // same Python object, so RefFile and list entries are identical instances.
            get { return Group.RefFile == this; }
        }
        public Boolean IsFromRefDir
        {
            get
            {
                // Read from Python once. For example, is_ref 1 stores 1 and returns true, while
                // is_ref 0 stores 0 and returns false without another Python call.
                if (_isRef < 0)
                {
                    _Lock();
                    PyInt isRef = PyInt.AsInt(_py.GetAttr("is_ref"));
                    _isRef = isRef.ToInt32();
                    _Unlock();
                }
                return _isRef > 0;
            }
        }
        public CheckState Marked
        {
            get
            {
                // Markability is asked on each read and never cached, so Disabled is never stored
                // in _marked_state.
                if (!Global.App.Results.IsMarkable(this))
                    return CheckState.Disabled;
                if (_marked_state == CheckState.Indefinite)
                {
                    _marked_state = Global.App.Results.IsMarked(this) ? CheckState.Checked : CheckState.Unchecked;
                }
                return _marked_state;
            }
            set
            {
                // Reference files are skipped without raising MarkStatusChanged.
                if (IsReference) return;
                // Any value other than Checked, including Indefinite and Disabled, unmarks the
                // file.
                if (value == CheckState.Checked)
                    Global.App.Results.Mark(this);
                else
                    Global.App.Results.Unmark(this);
                // The cache is cleared rather than set to value, so the next read asks Python for
                // the actual result.
                InvalidateMarkingCache();
                OnMarkStatusChanged();
            }
        }
        public String Path
        {
            get
            {
                _Lock();
                PyObject pyPath=_py.GetAttr("path");
                String path = pyPath.InvokeMethod("__unicode__").ToString();
                _Unlock();
                return path;
            }
        }

        /// <summary>
        /// Keeps one cache for each DeltaValues mode. Toggling DeltaValues switches which list is
        /// returned without clearing either one, and only Rename clears both.
        /// </summary>
        public List<String> data
        {
            get
            {
                if (Global.App.Results.DeltaValues)
                {
                    if (_data_delta == null)
                    {
                        _data_delta = Global.App.GetDisplayInfo(this, true);
                    }
                    return _data_delta;
                }
                else
                {
                    if (_data_normal == null)
                    {
                        _data_normal = Global.App.GetDisplayInfo(this, false);
                    }
                    return _data_normal;
                }
            }
        }

        /// <summary>
        /// Name through DupeCount read fixed positions 0 to 8 of data, so a display list shorter
        /// than nine entries makes the later properties throw ArgumentOutOfRangeException.
        /// </summary>
        public String Name
        {
            get
            {
                return data[0];
            }
        }
        public String Directory
        {
            get
            {
                return data[1];
            }
        }
        public String Size
        {
            get
            {
                return data[2];
            }
        }
        public String Extension
        {
            get
            {
                return data[3];
            }
        }
        public String Creation
        {
            get
            {
                return data[4];
            }
        }

        public String Modification
        {
            get
            {
                return data[5];
            }
        }
        public String Match
        {
            get
            {
                return data[6];
            }
        }
        public String WordsUsed
        {
            get
            {
                return data[7];
            }
        }
        public String DupeCount
        {
            get
            {
                return data[8];
            }
        }

        /// <summary>
        /// Called for each file by Results after mark_all, mark_none or mark_invert, since those
        /// calls change many files at once.
        /// </summary>
        public void InvalidateMarkingCache()
        {
            _marked_state = CheckState.Indefinite;
        }

        /// <summary>
        /// Returns false on any exception from the Python rename. On success, both display caches
        /// are cleared so the name and directory are read again.
        /// </summary>
        public Boolean Rename(String newName)
        {
            try
            {
                _Lock();
                // If this call throws, the catch releases the lock.
                _py.InvokeMethod("rename", new PyString(newName));
                _Unlock();
                _data_delta = null;
                _data_normal = null;
                return true;
            }
            catch 
            {
                _Unlock();
                return false;
            }
        }

        private void OnMarkStatusChanged()
        {
            if (MarkStatusChanged != null)
                MarkStatusChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Represents one Python duplicate group. It caches the reference file and the member list as
    /// wrappers obtained through Results, so the members are the same instances as in the flat
    /// list.
    /// </summary>
    public class DuplicateGroup:Py
    {
        protected DuplicateFile _ref_file;
        protected List<DuplicateFile> _dupes;

        public DuplicateGroup(PyObject pyRef) : base(pyRef) { }
        public Int32 Count
        {
            get 
            {
                _Lock();
                // Asked from Python on each call; RemoveDuplicate relies on it to detect a group
                // left empty.
                Int32 count=(Int32)_py.Length();
                _Unlock();
                return count; 
            }
        }

        public DuplicateFile RefFile
        {
            get 
            {
                if (_ref_file == null)
                {
                    _Lock();
                    PyObject refPy = _py.GetAttr("ref");
                    _Unlock();
                    // Resolved through Results so the reference is the shared wrapper that
                    // DuplicateFile.IsReference compares against.
                    _ref_file=Global.App.Results._GetDupe(refPy);
                }
                return _ref_file;
            }
        }
        public List<DuplicateFile> dupes
        {
            get
            {
                if (_dupes == null)
                {
                    _dupes=new List<DuplicateFile>();
                    _Lock();
                    PyObject dupesPy = _py.GetAttr("dupes");
                    PyList pyList = PyList.AsList(dupesPy);
                    for (Int32 i = 0; i < pyList.Length(); i++)
                    {
                        PyObject elem = pyList[i];
                        _dupes.Add(Global.App.Results._GetDupe(elem));
                    }
                    _Unlock();
                }
                return _dupes;
            }
        }
        /// <summary>
        /// Clears both caches so the next access reads the reference and members from Python again;
        /// used after make_ref and after a removal.
        /// </summary>
        public void Invalidate()
        {
            _dupes=null;
            _ref_file=null;
        }
    }

    /// <summary>
    /// Root wrapper for the Python results object. It owns the identity maps, the cached flat and
    /// grouped lists, the delta display flag, and every marking, sorting and removal call.
    /// </summary>
    public class Results:Py
    {
        private Boolean _delta_values;
        /// <summary>
        /// Identity map, so a Python object gets a single wrapper and its caches and event
        /// subscriptions stay on that one instance.
        /// </summary>
        private Dictionary<PyObject, DuplicateGroup> _py_to_group = new Dictionary<PyObject,DuplicateGroup>();
        private Dictionary<PyObject, DuplicateFile> _py_to_dupe = new Dictionary<PyObject, DuplicateFile>();
        private List<DuplicateFile> _dupes;
        private List<DuplicateGroup> _groups;
        public event EventHandler<DuplicateFileEventArgs> CreateDuplicate;

        public Results(PyObject pyRef)
            : base(pyRef)
        {
        }
        /// <summary>
        /// Read by DuplicateFile.data to choose its cache and passed to Python by SortDupes.
        /// </summary>
        public Boolean DeltaValues
        {
            get { return _delta_values; }
            set { _delta_values = value; }
        }
        public List<DuplicateFile> Dupes
        {
            get 
            {
                if (_dupes == null)
                {
                    _dupes = new List<DuplicateFile>();
                    _Lock();
                    PyList pyList = PyList.AsList(_py.GetAttr("dupes"));
                    for (Int32 i = 0; i < pyList.Length(); i++)
                    {
                        PyObject pyRef = pyList[i];
                        _dupes.Add(_GetDupe(pyRef));
                    }
                    _Unlock();
                }
                return _dupes;
            }
        }
        public List<DuplicateGroup> Groups
        {
            get 
            {
                if (_groups == null)
                {
                    _groups = new List<DuplicateGroup>();
                    _Lock();
                    PyObject pyGroups = _py.GetAttr("groups");
                    PyList pyList = PyList.AsList(pyGroups);
                    for (Int32 i = 0; i < pyList.Length(); i++)
                    {
                        DuplicateGroup group = _GetGroup(pyList[i]);
                        _groups.Add(group);
                    }
                    _Unlock();
                }
                return _groups; 
            }
        }
        public String StatLine
        {
            get
            {
                _Lock();
                String statLine=_py.GetAttr("stat_line").ToString();
                _Unlock();
                return statLine;
            }
        }
        public Int32 MarkedCount
        {
            get 
            {
                _Lock();
                PyInt count=PyInt.AsInt(_py.GetAttr("mark_count"));
                Int32 markCount=count.ToInt32();
                _Unlock();
                return markCount;
            }
        }
        /// <summary>
        /// On first sight of a Python file, asks Python for its group, gets or creates the group
        /// wrapper, and builds the file through App._CreateDuplicateFile. The file is stored before
        /// CreateDuplicate is raised, so a handler that calls back here receives the same instance,
        /// and the event fires once per new wrapper.
        /// </summary>
        internal DuplicateFile _GetDupe(PyObject pyRef)
        {
            if(!_py_to_dupe.ContainsKey(pyRef))
            {
                _Lock();
                PyObject pyGroup=_py.InvokeMethod("get_group_of_duplicate", pyRef);
                DuplicateGroup dupeGroup=_GetGroup(pyGroup);
                // The lock is released before the factory and the event handlers run.
                _Unlock();
                DuplicateFile dupeFile=Global.App._CreateDuplicateFile(dupeGroup, pyRef);
                _py_to_dupe[pyRef]=dupeFile;
                OnCreateDuplicate(dupeFile);
            }
            return _py_to_dupe[pyRef];
            
        }
        /// <summary>
        /// Only looks up or creates a wrapper; it makes no Python call and takes no lock.
        /// </summary>
        internal DuplicateGroup _GetGroup(PyObject pyRef)
        {
            if (!_py_to_group.ContainsKey(pyRef))
            {
                _py_to_group[pyRef]=new DuplicateGroup(pyRef);
            }
            return _py_to_group[pyRef];
        }

        /// <summary>
        /// Replacing the maps drops all existing wrappers from reuse, so the next access creates
        /// new ones and raises CreateDuplicate again for each.
        /// </summary>
        internal void Invalidate()
        {
            _groups = null;
            _dupes = null;
            _py_to_group = new Dictionary<PyObject, DuplicateGroup>();
            _py_to_dupe = new Dictionary<PyObject, DuplicateFile>();
        }

        internal void InvalidateMarkingCache()
        {
            // Reading Dupes loads the flat list first if it is null, which can create wrappers.
            foreach (DuplicateFile dupe in Dupes)
            {
                dupe.InvalidateMarkingCache();
            }
        }

        public Boolean IsMarkable(DuplicateFile dupe)
        {
            _Lock();
            PyObject markable = _py.InvokeMethod("is_markable", dupe._py);
            // The Python result is read as an integer and tested for being positive; for example,
            // True gives 1 and so true.
            Boolean result = PyInt.AsInt(markable).ToInt16() > 0;
            _Unlock();
            return result;
        }

        public Boolean IsMarked(DuplicateFile dupe)
        {
            _Lock();
            PyObject marked = _py.InvokeMethod("is_marked", dupe._py);
            Boolean result = PyInt.AsInt(marked).ToInt16() > 0;
            _Unlock();
            return result;
        }
        /// <summary>
        /// The group is invalidated because its reference changed, and the flat list is read again
        /// on next access.
        /// </summary>
        public void MakeRef(DuplicateFile dupe)
        {
            _Lock();
            _py.InvokeMethod("make_ref", dupe._py);
            _Unlock();
            dupe.Group.Invalidate();
            _dupes = null;
        }
        /// <summary>
        /// Leaves cache clearing to the caller; the DuplicateFile.Marked setter clears its own
        /// cache after calling this.
        /// </summary>
        public void Mark(DuplicateFile dupe)
        {
            _Lock();
            _py.InvokeMethod("mark", dupe._py);
            _Unlock();
        }
        public void MarkAll()
        {
            _Lock();
            _py.InvokeMethod("mark_all");
            _Unlock();
            InvalidateMarkingCache();
        }
        public void MarkNone()
        {
            _Lock();
            _py.InvokeMethod("mark_none");
            _Unlock();
            InvalidateMarkingCache();
        }
        public void MarkInvert()
        {
            _Lock();
            _py.InvokeMethod("mark_invert");
            _Unlock();
            InvalidateMarkingCache();
        }
        /// <summary>
        /// Python drops the file first, then the file is taken out of the flat list, its group's
        /// members and the identity map. Once the Python group reports zero members, any cached
        /// members left are also taken out of the flat list, and the group is dropped from Groups
        /// and its map.
        /// </summary>
        public void RemoveDuplicate(DuplicateFile dupe)
        {
            _Lock();
            _py.InvokeMethod("remove_duplicate", dupe._py);
            _Unlock();
            // If the flat list was not loaded, this rebuilds it from Python, which no longer holds
            // the file, so Remove finds nothing.
            Dupes.Remove(dupe);
            DuplicateGroup dupeGroup = dupe.Group;
            dupeGroup.dupes.Remove(dupe);
            // A later _GetDupe on the same Python object would create a new wrapper and raise
            // CreateDuplicate again.
            _py_to_dupe.Remove(dupe._py);
            if (dupeGroup.Count == 0)
            {
                foreach (DuplicateFile elem in dupeGroup.dupes)
                {
                    Dupes.Remove(elem);
                }
                Groups.Remove(dupeGroup);
                _py_to_group.Remove(dupeGroup._py);
            }
            else
            {
                // A removed reference leaves the group a new one: the group and the flat list are
                // read again.
                dupeGroup.Invalidate();
                _dupes = null;
            }
        }
        /// <summary>
        /// The booleans are sent as 0 or 1 integers, for example asc true gives 1, and the current
        /// DeltaValues is passed as a third flag. The flat list is cleared so it is read again in
        /// the new order.
        /// </summary>
        public void SortDupes(Int32 key, Boolean asc)
        {
            _Lock();
            PyInt pykey = new PyInt(key);
            PyInt pyasc = new PyInt(Convert.ToByte(asc));
            PyInt pyDelta = new PyInt(Convert.ToByte(DeltaValues));
            _py.InvokeMethod("sort_dupes", pykey, pyasc, pyDelta);
            _dupes = null;
            _Unlock();
        }
        
        /// <summary>
        /// Same as SortDupes but for groups, with no delta flag; only the group list is cleared.
        /// </summary>
        public void SortGroups(Int32 key, Boolean asc)
        {
            _Lock();
            PyInt pykey = new PyInt(key);
            PyInt pyasc = new PyInt(Convert.ToByte(asc));
            _py.InvokeMethod("sort_groups", pykey, pyasc);
            _groups = null;
            _Unlock();
        }
        
        public void Unmark(DuplicateFile dupe)
        {
            _Lock();
            _py.InvokeMethod("unmark", dupe._py);
            _Unlock();
        }

        private void OnCreateDuplicate(DuplicateFile duplicateFile)
        {
            if (CreateDuplicate != null)
                CreateDuplicate(this, new DuplicateFileEventArgs(duplicateFile));
        }
    }
}
