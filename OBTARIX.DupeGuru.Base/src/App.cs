/*
 * Wraps a scripting-side app object, forwarding each .NET call to a same-named or listed method of
 * that object. Every call into it runs between _Lock and _Unlock. The constructor wraps the
 * results and directories attributes once and keeps those wrappers. Load and Scan invalidate the
 * results wrapper after the call returns. Scanner forwards the match threshold as an attribute
 * write.
 */
using System;
using System.Collections.Generic;
using Python.Runtime;

namespace OBTARIX.DupeGuru.Base
{
    /// <summary>
    /// Wraps the core's app object; Results and Directories wrap its results and directories for
    /// the whole life of the app.
    /// </summary>
    public class App : Py
    {
        /// <summary>
        /// This constructor never assigns it, so Scanner returns null unless a derived class sets
        /// it.
        /// </summary>
        protected Scanner _scanner;
        private Results _results;
        private Directories _directories;

        public App(PyObject pyRef) : base(pyRef)
        {
            _Lock();
            _results = new Results(_py.GetAttr("results"));
            _directories = new Directories(_py.GetAttr("directories"));
            _Unlock();
        }
        public Scanner Scanner
        {
            get { return _scanner; }
        }
        public Results Results
        {
            get { return _results; }
        }
        public Directories Directories
        {
            get { return _directories; }
        }

        /// <summary>
        /// Virtual so a derived app can return its own DuplicateFile subtype; the base returns the
        /// plain wrapper.
        /// </summary>
        public virtual DuplicateFile _CreateDuplicateFile(DuplicateGroup group, PyObject pyRef)
        {
            return new DuplicateFile(group, pyRef);
        }

        public List<String> GetDisplayInfo(DuplicateFile dupe, Boolean delta)
        {
            List<String> result = new List<String>();
            _Lock();
            // delta crosses as the integer 0 or 1, and each returned item is converted with
            // ToString in list order.
            PyList pyList = PyList.AsList(_py.InvokeMethod("GetDisplayInfo", dupe._py, new PyInt(Convert.ToByte(delta))));
            for (Int32 i = 0; i < pyList.Length(); i++)
            {
                result.Add(pyList[i].ToString());
            }
            _Unlock();
            return result;
        }

        private void _Call(String method)
        {
            _Lock();
            _py.InvokeMethod(method);
            _Unlock();
        }

        /// <summary>
        /// Loads the last results; the wrappers of the results before are dropped.
        /// </summary>
        public void Load()
        {
            _Call("Load");
            // Runs only after the core has reloaded, so the results wrapper drops what it held for
            // the earlier results.
            _results.Invalidate();
        }
        public void Save()
        {
            _Call("Save");
        }
        public void LoadIgnoreList()
        {
            _Call("LoadIgnoreList");
        }
        public void SaveIgnoreList()
        {
            _Call("SaveIgnoreList");
        }
        public void AddDirectory(String path)
        {
            _Lock();
            _py.InvokeMethod("AddDirectory", new PyString(path));
            _Unlock();
        }
        public void RemoveDirectory(Directory directory)
        {
            _Lock();
            _py.InvokeMethod("RemoveDirectory", directory._py);
            _Unlock();
        }
        public void Scan()
        {
            _Call("Scan");
            _results.Invalidate();
        }
    }

    public class Scanner : Py
    {
        public Scanner(PyObject pyRef) : base(pyRef) { }

        /// <summary>
        /// The lowest match percentage that groups two pictures.
        /// </summary>
        public Int32 FilterHardness
        {
            set
            {
                _Lock();
                // Write-only: the value goes straight to min_match_percentage, and no getter reads
                // it back.
                _py.SetAttr("min_match_percentage", new PyInt(value));
                _Unlock();
            }
        }
    }
}
