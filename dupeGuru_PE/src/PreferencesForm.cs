/*
 * Dialog that loads the current preferences into a number box and a check box, and copies them
 * back when OK is pressed.
 */
using System.Windows.Forms;

namespace dupeGuru_PE {
    /// <summary>
    /// Filter hardness and Match scaled; only OK writes them to Global.pref.
    /// </summary>
    class PreferencesForm : Form {
        private NumericUpDown _filterHardness = new NumericUpDown();
        private CheckBox _matchScaled = new CheckBox();

        public PreferencesForm() {
            Text = "Preferences";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(330, 120);
            Controls.Add(new Label { Text = "Filter hardness:", Left = 10, Top = 14, Width = 110 });
            _filterHardness.Minimum = 1;
            _filterHardness.Maximum = 100;
            // Setting Value outside 1 to 100 throws, so a stored hardness must lie in this range
            // for _Show to work.
            _filterHardness.SetBounds(130, 10, 60, 24);
            _matchScaled.Text = "Match scaled";
            _matchScaled.SetBounds(10, 45, 200, 24);
            Button reset = new Button { Text = "Reset to Defaults", Left = 10, Top = 85, Width = 130 };
            reset.Click += delegate {
                // Only the controls change here, so pressing Cancel afterwards keeps the stored
                // values.
                Preferences defaults = new Preferences();
                defaults.ResetToDefault();
                _Show(defaults);
            };
            // Because a DialogResult is set, the button closes the dialog, and its Click handler
            // runs before ShowDialog returns.
            Button ok = new Button { Text = "OK", Left = 165, Top = 85, Width = 75, DialogResult = DialogResult.OK };
            ok.Click += delegate {
                Global.pref.FilterHardness = (int)_filterHardness.Value;
                Global.pref.MatchScaled = _matchScaled.Checked;
            };
            Button cancel = new Button { Text = "Cancel", Left = 245, Top = 85, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _filterHardness, _matchScaled, reset, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            _Show(Global.pref);
        }

        private void _Show(Preferences preferences) {
            _filterHardness.Value = preferences.FilterHardness;
            _matchScaled.Checked = preferences.MatchScaled;
        }
    }
}
