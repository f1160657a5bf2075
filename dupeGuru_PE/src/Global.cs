/*
 * Exposes the inherited shared _pref field cast to this application's Preferences type.
 */
namespace dupeGuru_PE {
	class Global : OBTARIX.DupeGuru.Base.Global {
		public static new Preferences pref {
			get {return (Preferences)_pref;}
			set {_pref = value;}
		}
	}
}
