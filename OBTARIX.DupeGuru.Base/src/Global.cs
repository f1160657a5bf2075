/*
 * Static holder for the shared App and Preferences, which the wrapper classes reach through
 * Global.App.
 */
namespace OBTARIX.DupeGuru.Base
{
    public class Global
    {
        private static App _app;
        protected static Preferences _pref;

        public static App App
        {
            get {return _app;}
            set {_app = value;}
        }
        public static Preferences pref
        {
            get { return _pref; }
            set { _pref = value; }
        }
    }
}
