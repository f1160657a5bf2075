/*
 * Wraps a Python directory object as a tree node whose children and state come from the
 * application. The name is read once in the constructor. Child nodes are built lazily from the
 * Python "dirs" list. State is read from and written through Global.App.Directories, and a change
 * is pushed down to any children already loaded.
 */
using System;
using System.Collections.Generic;
using Python.Runtime;
using System.Runtime.CompilerServices;

namespace OBTARIX.DupeGuru.Base
{
    public class Directory:Py
    {
        private List<Directory> _items;
        private String _name;
        private DirectoryState _state;
        public event EventHandler<EventArgs> DirectoryRemoved;

        public Directory(PyObject pyRef):base(pyRef)
        {
            _Lock();
            _name = _py.GetAttr("name").ToString();
            _Unlock();
            _RefreshState();
        }
        public List<Directory> Items
        {
            get
            {
                // Children are built on first access and then kept, so later changes to the Python
                // list do not show up in this cached list.
                if (_items == null)
                {
                    _items = new List<Directory>();
                    _Lock();
                    PyObject pyDirs = _py.GetAttr("dirs");
                    PyList pyList = PyList.AsList(pyDirs);
                    for (Int32 i = 0; i < pyList.Length(); i++)
                    {
                        Directory dir = new Directory(pyList[i]);
                        _items.Add(dir);
                    }
                    _Unlock();
                }
                return _items;
            }
        }
        public String Name
        {
            get { return _name; }
        }

        public DirectoryState State
        {
            get
            {
                return _state;
            }
            set
            {
                Global.App.Directories.SetState(this, value);
                _RefreshState();
            }
        }

        private void _RefreshState()
        {
            _state = Global.App.Directories.GetState(this);
            // Only children that are already loaded are refreshed here; children created later
            // read their own state in their constructor.
            if (_items != null)
            {
                foreach (Directory item in Items)
                {
                    item._RefreshState();
                }
            }
        }

        public void Remove()
        {
            Global.App.RemoveDirectory(this);
            if (DirectoryRemoved != null)
                DirectoryRemoved(this, new EventArgs());
        }
    }
}
