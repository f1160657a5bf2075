using System;
using System.Collections.Generic;
using Python.Runtime;

namespace OBTARIX.DupeGuru.Base
{
    public enum DirectoryState { Normal, Reference, Excluded }

    /// <summary>
    /// The folders to scan; a subfolder without a state of its own follows its parent.
    /// </summary>
    public class Directories : Py
    {
        public Directories(PyObject pyRef) : base(pyRef) { }

        /// <summary>
        /// The root folders, wrapped anew on each read.
        /// </summary>
        public List<Directory> Items
        {
            get
            {
                List<Directory> items = new List<Directory>();
                _Lock();
                PyList pyList = PyList.AsList(_py.GetAttr("dirs"));
                for (Int32 i = 0; i < pyList.Length(); i++)
                {
                    items.Add(new Directory(pyList[i]));
                }
                _Unlock();
                return items;
            }
        }

        public DirectoryState GetState(Directory directory)
        {
            _Lock();
            Int32 state = _py.InvokeMethod("get_state", directory._py).As<Int32>();
            _Unlock();
            return (DirectoryState)state;
        }

        public void SetState(Directory directory, DirectoryState state)
        {
            _Lock();
            _py.InvokeMethod("set_state", directory._py, new PyInt((Int32)state));
            _Unlock();
        }
    }
}
