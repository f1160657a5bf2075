/*
 * Extends the base preferences with a MatchScaled setting. MainSection maps it to a configuration
 * property with a default of false. Preferences keeps a copy in a public field, reading it in
 * after the base load and writing it back after the base save of the "main" section. Reset
 * overrides apply base defaults first, then this application's own values.
 */
using System.Configuration;

namespace dupeGuru_PE
{
	public class MainSection : OBTARIX.DupeGuru.Base.MainSection
	{
		#region Properties
		[ConfigurationPropertyAttribute("MatchScaled", DefaultValue = false)]
		public bool MatchScaled
		{
			get { return (bool)this["MatchScaled"]; }
			set { this["MatchScaled"] = value; }
		}
		#endregion
	}

	public class Preferences : OBTARIX.DupeGuru.Base.Preferences
	{
		public bool MatchScaled;

		public Preferences() : base(5, "dupeGuru PE", Program.AppData) {}
		protected override OBTARIX.DupeGuru.Base.MainSection _newMainSection() {
			return new MainSection();
		}
		/// <summary>
		/// Only columns 0, 1, 2, 4 and 7 are changed here; the other columns keep the widths set by
		/// the base reset.
		/// </summary>
		public override void ResetColumnsToDefault() {
			base.ResetColumnsToDefault();
			ColumnWidths[0] = 180;
			ColumnWidths[1] = 220;
			ColumnWidths[2] = 75;
			ColumnWidths[4] = 80;
			ColumnWidths[7] = 60;
		}
		public override void ResetToDefault() {
			base.ResetToDefault();
			FilterHardness = 95;
			MatchScaled = false;
		}
		protected override void _loadMainSection(Configuration conf) {
			base._loadMainSection(conf);
			MainSection ms = (MainSection)conf.Sections["main"];
			MatchScaled = ms.MatchScaled;
		}
		protected override void _saveMainSection(Configuration conf) {
			base._saveMainSection(conf);
			MainSection ms = (MainSection)conf.Sections["main"];
			ms.MatchScaled = MatchScaled;
		}
	}
}
