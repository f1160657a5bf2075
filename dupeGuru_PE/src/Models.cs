/*
 * Exposes the app's global duplicate results to a tree control through two models that share one
 * base. ResultsModel builds two levels, with each group's reference file at the root and that
 * group's duplicates beneath it, while PowerMarkerModel lists all duplicates flat. Sort hands the
 * work to the global results, then Refresh raises a structure change on an empty path so the
 * control reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dupeGuru_PE
{
    abstract class BaseModel : HS.Controls.Tree.Base.BaseTreeModel
    {
        public abstract void Sort(int key, bool asc);

        public void Refresh()
        {
            OnStructureChanged(new HS.Controls.Tree.Base.TreePathEventArgs());
        }
    }

    class ResultsModel : BaseModel
    {
        public override void Sort(int key, bool asc)
        {
            OBTARIX.DupeGuru.Base.Global.App.Results.SortGroups(key, asc);
            Refresh();
        }

        public override System.Collections.IEnumerable GetChildren(HS.Controls.Tree.Base.TreePath treePath)
        {
            if (treePath.IsEmpty())
            {
                foreach (OBTARIX.DupeGuru.Base.DuplicateGroup group in OBTARIX.DupeGuru.Base.Global.App.Results.Groups)
                {
                    yield return group.RefFile;
                }
            }
            else
            {
                //Node = Group
                DuplicateFile gnode = (DuplicateFile)treePath.LastNode;
                // The node is a reference file, so its children are the duplicates of the group it
                // belongs to.
                foreach (DuplicateFile dups in gnode.Group.dupes)
                    yield return dups;
            }
        }

        public override int GetChildrenCount(HS.Controls.Tree.Base.TreePath treePath)
        {
            // Duplicate rows are leaves: a path such as [reference, duplicate] has length 2 and
            // returns 0 before any cast.
            if (treePath.FullPath.Length > 1)
                return 0;
            if (treePath.IsEmpty()) //Root, provide group
                return OBTARIX.DupeGuru.Base.Global.App.Results.Groups.Count;

            // A one-node path always holds a root-level reference file, so the cast holds.
            DuplicateFile node = (DuplicateFile)treePath.LastNode;

            //Node is group
            return node.Group.dupes.Count;
        }
    }

    class PowerMarkerModel : BaseModel
    {
        public override void Sort(int key, bool asc)
        {
            OBTARIX.DupeGuru.Base.Global.App.Results.SortDupes(key, asc);
            Refresh();
        }

        public override System.Collections.IEnumerable GetChildren(HS.Controls.Tree.Base.TreePath treePath)
        {
            return OBTARIX.DupeGuru.Base.Global.App.Results.Dupes;
        }

        public override int GetChildrenCount(HS.Controls.Tree.Base.TreePath treePath)
        {
            if (treePath.IsEmpty())
                return OBTARIX.DupeGuru.Base.Global.App.Results.Dupes.Count;

            // Any non-root node is a duplicate row with no children, which keeps this list flat.
            return 0;
        }
    }
}
