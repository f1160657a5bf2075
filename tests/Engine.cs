using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Python.Runtime;
using Xunit;

// The app object and preferences are process-wide, as in the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// Starts the Python engine once as Program.Main does, and builds app objects as it does.
    /// </summary>
    static class Engine {
        static Engine() {
            PythonEngine.Initialize();
            PythonEngine.BeginAllowThreads();
        }

        public static string NewFolder() {
            string path = Path.Combine(Path.GetTempPath(), "dgpe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static dupeGuru_PE.App NewApp(string appdata) {
            using (Python.Runtime.Py.GIL()) {
                PyObject app_pe = Python.Runtime.Py.Import("dupeguru.app_pe_dotnet");
                dupeGuru_PE.App app = new dupeGuru_PE.App(app_pe.GetAttr("DupeGuruPE").Invoke(new PyString(appdata)));
                OBTARIX.DupeGuru.Base.Global.App = app;
                return app;
            }
        }

        /// <summary>
        /// Scans with the given preferences, as the Directories window does.
        /// </summary>
        public static void Scan(dupeGuru_PE.App app, bool matchScaled, int filterHardness) {
            dupeGuru_PE.Scanner scanner = (dupeGuru_PE.Scanner)app.Scanner;
            scanner.MatchScaled = matchScaled;
            scanner.FilterHardness = filterHardness;
            app.Scan();
        }

        /// <summary>
        /// A picture of one colour with a square of another in its top left quarter.
        /// </summary>
        public static string Draw(string folder, string name, int size, Color back, Color square) {
            string path = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(size, size)) {
                using (Graphics graphics = Graphics.FromImage(bitmap)) {
                    graphics.Clear(back);
                    graphics.FillRectangle(new SolidBrush(square), 0, 0, size / 2, size / 2);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }
    }
}
