/*
 * Main window that shows the results as a flat, checkable list. Rows come from whichever of the
 * two models is current, walked depth first so that every row is followed by its children. _Fill
 * rebuilds the whole list; it runs after each toolbar action and whenever a model reports a
 * structure change. Ticking a row marks its file in the results, and the status line follows each
 * file's mark changes through handlers hooked as duplicates are created. Column widths are written
 * back into Global.pref as the user resizes them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using dupeGuru_PE.Properties;
using TreeCheckState = HS.Controls.Tree.Base.CheckState;

namespace dupeGuru_PE {
    /// <summary>
    /// The main window: the rows of the current model (the groups, or the duplicates alone with
    /// Power Marker on), refilled whenever the model's structure changes.
    /// </summary>
    class MainForm : Form {
        /// <summary>
        /// Nine names, matching the nine default widths; the constructor reads
        /// Global.pref.ColumnWidths by the same index, so that list needs at least this many
        /// entries.
        /// </summary>
        private static readonly string[] _columnNames = {"Name", "Directory", "Size", "Extension", "Dimensions", "Creation", "Modification", "Match %", "Dupe Count"};
        private ResultsModel _resultsModel = new ResultsModel();
        private PowerMarkerModel _powerMarkerModel = new PowerMarkerModel();
        private BaseModel _model;
        private ListView _list = new ListView();
        private ToolStripStatusLabel _statLine = new ToolStripStatusLabel();
        /// <summary>
        /// True while rows are being set from code, so that _ItemCheck ignores the check events
        /// this causes.
        /// </summary>
        private bool _filling;
        /// <summary>
        /// -1 means no column has been sorted yet, so the next header click sorts ascending.
        /// </summary>
        private int _sortColumn = -1;
        private bool _sortAsc;

        public MainForm() {
            Text = "dupeGuru PE";
            ClientSize = new Size(1000, 500);
            ToolStrip toolbar = new ToolStrip();
            toolbar.ImageScalingSize = new Size(32, 32);
            toolbar.Items.Add("Directories", Resources.folder32, delegate {
                new DirectoriesForm().ShowDialog(this);
                // The dialog may have run a scan, so the rows are rebuilt once it closes.
                _Fill();
            });
            ToolStripDropDownButton actions = new ToolStripDropDownButton("Actions", Resources.actions_32);
            actions.DropDownItems.Add("Mark All", null, delegate { Global.App.Results.MarkAll(); _Fill(); });
            actions.DropDownItems.Add("Mark None", null, delegate { Global.App.Results.MarkNone(); _Fill(); });
            actions.DropDownItems.Add("Invert Marking", null, delegate { Global.App.Results.MarkInvert(); _Fill(); });
            actions.DropDownItems.Add("Make Selected Reference", null, delegate { _MakeSelectedReference(); });
            actions.DropDownItems.Add("Remove Selected from Results", null, delegate { _RemoveSelected(); });
            actions.DropDownItems.Add("Rename Selected", null, delegate { _RenameSelected(); });
            actions.DropDownItems.Add("Clear Picture Cache", null, delegate { ((App)Global.App).ClearPicureCache(); });
            toolbar.Items.Add(actions);
            ToolStripButton delta = new ToolStripButton("Delta Values", Resources.delta_32);
            delta.CheckOnClick = true;
            delta.CheckedChanged += delegate {
                // _Fill builds the rows again from each file's data after the change.
                Global.App.Results.DeltaValues = delta.Checked;
                _Fill();
            };
            toolbar.Items.Add(delta);
            ToolStripButton powerMarker = new ToolStripButton("Power Marker", Resources.power_marker_32);
            powerMarker.CheckOnClick = true;
            powerMarker.CheckedChanged += delegate {
                _model = powerMarker.Checked ? (BaseModel)_powerMarkerModel : _resultsModel;
                // The sort state belongs to the previous model, so it is forgotten on a switch.
                _sortColumn = -1;
                _Fill();
            };
            toolbar.Items.Add(powerMarker);
            toolbar.Items.Add("Preferences", Resources.preferences_32, delegate { new PreferencesForm().ShowDialog(this); });

            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.CheckBoxes = true;
            _list.FullRowSelect = true;
            _list.HideSelection = false;
            for (int i = 0; i < _columnNames.Length; i++)
                _list.Columns.Add(_columnNames[i], Global.pref.ColumnWidths[i]);
            _list.ColumnWidthChanged += delegate(object sender, ColumnWidthChangedEventArgs e) {
                // Widths go straight into the preferences, so they are kept whenever Global.pref
                // is saved.
                Global.pref.ColumnWidths[e.ColumnIndex] = _list.Columns[e.ColumnIndex].Width;
            };
            _list.ColumnClick += delegate(object sender, ColumnClickEventArgs e) {
                // The same header again reverses the order.
                _sortAsc = e.Column == _sortColumn ? !_sortAsc : true;
                _sortColumn = e.Column;
                // There is no refill here; the rows change through the StructureChanged handlers
                // below when the model raises that event.
                _model.Sort(e.Column, _sortAsc);
            };
            _list.ItemCheck += _ItemCheck;
            _list.AfterLabelEdit += _AfterLabelEdit;
            StatusStrip status = new StatusStrip();
            status.Items.Add(_statLine);
            Controls.Add(_list);
            Controls.Add(toolbar);
            Controls.Add(status);

            Global.App.Results.CreateDuplicate += delegate(object sender, OBTARIX.DupeGuru.Base.DuplicateFileEventArgs e) {
                // This lets the status line follow each mark change without rebuilding the list.
                e.DuplicateFile.MarkStatusChanged += delegate { _statLine.Text = Global.App.Results.StatLine; };
            };
            _resultsModel.StructureChanged += delegate { _Fill(); };
            _powerMarkerModel.StructureChanged += delegate { _Fill(); };
            _model = _resultsModel;
            _Fill();
            FormClosed += delegate { ((App)Global.App).Quit(); };
        }

        private void _Fill() {
            _filling = true;
            // BeginUpdate and EndUpdate hold back redrawing until all rows are in.
            _list.BeginUpdate();
            _list.Items.Clear();
            // An empty TreePath stands for the root, so the walk starts at the top-level rows.
            _AddRows(new HS.Controls.Tree.Base.TreePath());
            _list.EndUpdate();
            _filling = false;
            _statLine.Text = Global.App.Results.StatLine;
        }

        private void _AddRows(HS.Controls.Tree.Base.TreePath parent) {
            if (_model.GetChildrenCount(parent) == 0) return;
            foreach (DuplicateFile file in _model.GetChildren(parent)) {
                ListViewItem item = new ListViewItem(file.data.ToArray());
                item.Tag = file;
                item.Checked = file.Marked == TreeCheckState.Checked;
                if (file.IsReference) item.ForeColor = Color.Blue;
                _list.Items.Add(item);
                // Recursing right after adding the row puts a node's children directly under it: a
                // parent with children X and Y gives the rows parent, X, Y.
                _AddRows(new HS.Controls.Tree.Base.TreePath(parent, file));
            }
        }

        private void _ItemCheck(object sender, ItemCheckEventArgs e) {
            if (_filling) return;
            ListViewItem item = _list.Items[e.Index];
            DuplicateFile file = (DuplicateFile)item.Tag;
            file.Marked = e.NewValue == CheckState.Checked ? TreeCheckState.Checked : TreeCheckState.Unchecked;
            // A reference stays unticked: the box shows the file's state once the click is done.
            bool marked = file.Marked == TreeCheckState.Checked;
            // ItemCheck is raised before the ListView applies e.NewValue, so setting Checked here
            // would be overwritten. The posted call runs afterwards, with _filling set so that it
            // is not taken as a new click.
            BeginInvoke(new MethodInvoker(delegate {
                _filling = true;
                item.Checked = marked;
                _filling = false;
            }));
        }

        private void _MakeSelectedReference() {
            if (_list.SelectedItems.Count == 0) return;
            // Only the first selected row is used.
            Global.App.Results.MakeRef((DuplicateFile)_list.SelectedItems[0].Tag);
            _Fill();
        }

        private void _RemoveSelected() {
            foreach (ListViewItem item in _list.SelectedItems) {
                DuplicateFile file = (DuplicateFile)item.Tag;
                // A group emptied by an earlier removal has left the results with its files.
                if (file.Group.Count > 0)
                    Global.App.Results.RemoveDuplicate(file);
            }
            // There is one refill after all removals, so the rows being looped over stay in place
            // until the end.
            _Fill();
        }

        private void _RenameSelected() {
            if (_list.SelectedItems.Count == 0) return;
            // Label editing is switched on only for this edit and off again in _AfterLabelEdit, so
            // ordinary clicks never start a rename.
            _list.LabelEdit = true;
            _list.SelectedItems[0].BeginEdit();
        }

        private void _AfterLabelEdit(object sender, LabelEditEventArgs e) {
            _list.LabelEdit = false;
            // A null label means the edit was cancelled or the text was left unchanged.
            if (e.Label == null) return;
            DuplicateFile file = (DuplicateFile)_list.Items[e.Item].Tag;
            if (!file.Rename(e.Label)) {
                // Cancelling the edit puts the old name back in the row.
                e.CancelEdit = true;
                MessageBox.Show(this, String.Format("\"{0}\" cannot be renamed to \"{1}\".", file.Name, e.Label), "Rename");
            }
        }
    }
}
