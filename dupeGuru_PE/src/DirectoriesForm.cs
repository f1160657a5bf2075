/*
 * Shows the app's scan folders as a tree that loads subfolders only when a node is expanded, with
 * each node labelled by its state. The user can add and remove folders and change a folder's
 * state. Adding a folder goes through Global.App and the recent-folder list in Global.pref, then
 * rebuilds the whole tree. Scan copies the scanner settings from Global.pref before running the
 * scan in a progress dialog.
 */
using System;
using System.Windows.Forms;
using HS.Dialogs;
using OBTARIX.DupeGuru.Base;
using dupeGuru_PE.Properties;

namespace dupeGuru_PE {
    /// <summary>
    /// The folders to scan with their states; Scan closes the window once the results are in.
    /// </summary>
    class DirectoriesForm : Form {
        private TreeView _tree = new TreeView();
        private ToolStripSplitButton _add = new ToolStripSplitButton("Add");
        private ToolStripComboBox _state = new ToolStripComboBox();

        public DirectoriesForm() {
            Text = "Directories";
            ClientSize = new System.Drawing.Size(560, 400);
            ToolStrip toolbar = new ToolStrip();
            // The button part opens a folder picker; the drop-down part lists recent folders and
            // is filled in _FillTree.
            _add.ButtonClick += delegate {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _AddDirectory(dialog.SelectedPath);
            };
            toolbar.Items.Add(_add);
            toolbar.Items.Add("Remove", null, delegate {
                TreeNode node = _tree.SelectedNode;
                // Only top-level folders can be removed, and the tree node itself is dropped by
                // the DirectoryRemoved handler hooked in _FillTree.
                if (node != null && node.Parent == null)
                    ((Directory)node.Tag).Remove();
            });
            _state.DropDownStyle = ComboBoxStyle.DropDownList;
            // SelectedIndex is cast straight to DirectoryState, which holds only while the enum's
            // values run from zero in the order of its names.
            _state.Items.AddRange(Enum.GetNames(typeof(DirectoryState)));
            _state.SelectedIndexChanged += delegate {
                TreeNode node = _tree.SelectedNode;
                // AfterSelect sets SelectedIndex, which fires this handler; the equality check
                // keeps a plain selection from writing the state back.
                if (node == null || (int)((Directory)node.Tag).State == _state.SelectedIndex) return;
                ((Directory)node.Tag).State = (DirectoryState)_state.SelectedIndex;
                // _ShowStates relabels this node and every loaded node beneath it.
                _ShowStates(node);
            };
            toolbar.Items.Add(new ToolStripLabel("State:"));
            toolbar.Items.Add(_state);
            toolbar.Items.Add("Scan", null, delegate { _Scan(); });

            _tree.Dock = DockStyle.Fill;
            _tree.ImageList = new ImageList();
            _tree.ImageList.Images.Add(Resources.folder_16);
            _tree.BeforeExpand += delegate(object sender, TreeViewCancelEventArgs e) { _FillNode(e.Node); };
            _tree.AfterSelect += delegate { _state.SelectedIndex = (int)((Directory)_tree.SelectedNode.Tag).State; };
            Controls.Add(_tree);
            Controls.Add(toolbar);
            _FillTree();
        }

        private void _FillTree() {
            _tree.Nodes.Clear();
            foreach (Directory dir in Global.App.Directories.Items) {
                TreeNode node = _AddNode(_tree.Nodes, dir);
                // Only top-level nodes get this hook, matching the rule that only they can be
                // removed.
                dir.DirectoryRemoved += delegate { node.Remove(); };
            }
            _add.DropDownItems.Clear();
            foreach (string path in Global.pref.RecentDirectories)
                _add.DropDownItems.Add(path, null, delegate { _AddDirectory(path); });
        }

        private TreeNode _AddNode(TreeNodeCollection nodes, Directory dir) {
            TreeNode node = nodes.Add(dir.Name);
            node.Tag = dir;
            _ShowStates(node);
            // An empty node stands for the subfolders until the node is expanded.
            if (dir.Items.Count > 0)
                node.Nodes.Add(new TreeNode());
            return node;
        }

        private void _FillNode(TreeNode node) {
            // This runs on every expansion but fills the node only once: a lone child with a null
            // Tag can only be the placeholder, while a single real subfolder carries its
            // Directory.
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null) return;
            node.Nodes.Clear();
            foreach (Directory item in ((Directory)node.Tag).Items)
                _AddNode(node.Nodes, item);
        }

        private void _ShowStates(TreeNode node) {
            // Placeholder nodes have no Tag and keep their empty text.
            if (node.Tag == null) return;
            Directory dir = (Directory)node.Tag;
            node.Text = String.Format("{0} ({1})", dir.Name, dir.State);
            foreach (TreeNode child in node.Nodes)
                _ShowStates(child);
        }

        private void _AddDirectory(string path) {
            Global.App.AddDirectory(path);
            Global.pref.AddRecentDirectory(path);
            // Rebuilding collapses the tree, but it also refreshes the recent-folder drop-down
            // with the path just added.
            _FillTree();
        }

        private void _Scan() {
            Scanner scanner = (Scanner)Global.App.Scanner;
            // The scanner takes its settings from Global.pref at each scan, so changed preferences
            // apply from the next scan on.
            scanner.MatchScaled = Global.pref.MatchScaled;
            scanner.FilterHardness = Global.pref.FilterHardness;
            ProgressDialog.ShowProgressDialog("Scanning for duplicates...", new Work(Global.App.Scan));
            Close();
        }
    }
}
