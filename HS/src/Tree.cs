using System;
using System.Collections;

namespace HS.Controls.Tree.Base
{
    public enum CheckState { Indefinite, Checked, Unchecked, Disabled }

    /// <summary>
    /// The nodes from the root down to one node; the empty path is the root itself.
    /// </summary>
    public class TreePath
    {
        private object[] _path;

        public TreePath()
        {
            _path = new object[0];
        }
        public TreePath(TreePath parent, object node)
        {
            _path = new object[parent._path.Length + 1];
            parent._path.CopyTo(_path, 0);
            _path[parent._path.Length] = node;
        }
        public object[] FullPath
        {
            get { return _path; }
        }
        public object LastNode
        {
            get { return IsEmpty() ? null : _path[_path.Length - 1]; }
        }
        public bool IsEmpty()
        {
            return _path.Length == 0;
        }
    }

    public class TreePathEventArgs : EventArgs
    {
    }

    public abstract class BaseTreeModel
    {
        public event EventHandler<TreePathEventArgs> StructureChanged;

        public abstract IEnumerable GetChildren(TreePath treePath);
        public abstract int GetChildrenCount(TreePath treePath);

        protected void OnStructureChanged(TreePathEventArgs args)
        {
            if (StructureChanged != null)
                StructureChanged(this, args);
        }
    }
}
