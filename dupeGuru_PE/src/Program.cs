using System;
using System.Windows.Forms;
using System.IO;
using OBTARIX.DupeGuru.Base;
using Python.Runtime;

namespace dupeGuru_PE {
    static class Program {
        private static string _appdata;
        public static string AppData {
            get {return _appdata;}
        }
        
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Init various stuff
            string appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appdata = System.IO.Path.Combine(appdata, Application.CompanyName);
            appdata = System.IO.Path.Combine(appdata, Application.ProductName);
            _appdata = appdata;
            PythonEngine.Initialize();
            // The thread that starts the engine holds its lock: it is freed for every thread and
            // taken back before the shutdown.
            IntPtr threadState = PythonEngine.BeginAllowThreads();
            // The app object and preferences are built under the engine lock; the lock is released
            // before the UI starts.
            Python.Runtime.Py.GILState gs = Python.Runtime.Py.GIL();
            PyObject app_pe = Python.Runtime.Py.Import("dupeguru.app_pe_dotnet");
            PyObject DupeGuruPE = app_pe.GetAttr("DupeGuruPE");
            OBTARIX.DupeGuru.Base.Global.App = new App(DupeGuruPE.Invoke(new PyString(_appdata)));
            Global.pref = new Preferences();
            gs.Dispose();
            // Ok, we're loaded!
            OBTARIX.DupeGuru.Base.Global.App.LoadIgnoreList();
            HS.Dialogs.ProgressDialog.ShowProgressDialog("Loading results...", new HS.Dialogs.Work(OBTARIX.DupeGuru.Base.Global.App.Load));
            Global.pref.Load();
            Application.Run(new MainForm());
            // Shutdown
            Global.pref.Save();
            OBTARIX.DupeGuru.Base.Global.App.SaveIgnoreList();
            OBTARIX.DupeGuru.Base.Global.App.Save();
            PythonEngine.EndAllowThreads(threadState);
            // Nothing is kept for a reload of the engine: the process ends.
            RuntimeData.FormatterType = typeof(NoopFormatter);
            PythonEngine.Shutdown();
        }
    }
}
