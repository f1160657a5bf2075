using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using OBTARIX.DupeGuru.Base;
using App = dupeGuru_PE.App;

namespace Tests {
    public class ScanTests {
        private static App NewAppOn(string folder) {
            App app = Engine.NewApp(Engine.NewFolder());
            app.AddDirectory(folder);
            return app;
        }

        /// <summary>
        /// Sorting the reference file and the dupes together keeps the assertions independent of
        /// which file became the reference and of the group's order.
        /// </summary>
        private static string[] Names(DuplicateGroup group) {
            return new[] { group.RefFile }.Concat(group.dupes).Select(f => Path.GetFileName(f.Path)).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ScanGroupsEqualPicturesAndSkipsUnreadableOnes() {
            string folder = Engine.NewFolder();
            Engine.Draw(folder, "a.png", 40, Color.Red, Color.Blue);
            Engine.Draw(folder, "b.png", 40, Color.Red, Color.Blue);
            Engine.Draw(folder, "c.png", 40, Color.Green, Color.Yellow);
            // The test still expects exactly one group, so a .png file whose content is not a
            // picture is left out rather than failing the scan.
            File.WriteAllText(Path.Combine(folder, "bad.png"), "not a picture");
            App app = NewAppOn(folder);
            Engine.Scan(app, false, 95);
            Assert.Single(app.Results.Groups);
            Assert.Equal(new[] { "a.png", "b.png" }, Names(app.Results.Groups[0]));
        }

        [Fact]
        public void MatchHonoursMatchScaledAndFilterHardness() {
            string folder = Engine.NewFolder();
            Engine.Draw(folder, "a.png", 40, Color.Red, Color.Blue);
            Engine.Draw(folder, "big.png", 80, Color.Red, Color.Blue);
            App app = NewAppOn(folder);
            Engine.Scan(app, false, 95);
            // big.png is a.png at double size, so it groups only once the second Scan argument is
            // true.
            Assert.Empty(app.Results.Groups);
            Engine.Scan(app, true, 95);
            Assert.Single(app.Results.Groups);

            string other = Engine.NewFolder();
            Engine.Draw(other, "a.png", 40, Color.Red, Color.Blue);
            // Only the blue channel of the second color differs, so the match stays below 100: the
            // test expects 90 to 98, and a hardness of 99 rejects it.
            Engine.Draw(other, "near.png", 40, Color.Red, Color.FromArgb(0, 0, 180));
            app = NewAppOn(other);
            Engine.Scan(app, false, 90);
            Assert.Single(app.Results.Groups);
            // Match is a string on DuplicateFile, so it is parsed before the range check.
            Assert.InRange(int.Parse(((dupeGuru_PE.DuplicateFile)app.Results.Groups[0].dupes[0]).Match), 90, 98);
            Engine.Scan(app, false, 99);
            Assert.Empty(app.Results.Groups);
        }

        [Fact]
        public void ReferenceFolderGivesTheReferenceAndExcludedFolderIsNotScanned() {
            string root = Engine.NewFolder();
            Engine.Draw(root, "a.png", 40, Color.Red, Color.Blue);
            System.IO.Directory.CreateDirectory(Path.Combine(root, "refs"));
            Engine.Draw(Path.Combine(root, "refs"), "r.png", 40, Color.Red, Color.Blue);
            System.IO.Directory.CreateDirectory(Path.Combine(root, "skip", "inner"));
            // s.png and i.png copy a.png, so either one showing up in the group would mean the
            // excluded folder was scanned.
            Engine.Draw(Path.Combine(root, "skip"), "s.png", 40, Color.Red, Color.Blue);
            Engine.Draw(Path.Combine(root, "skip", "inner"), "i.png", 40, Color.Red, Color.Blue);
            App app = NewAppOn(root);
            OBTARIX.DupeGuru.Base.Directory rootDir = app.Directories.Items.Single();
            Assert.Equal(new[] { "refs", "skip" }, rootDir.Items.Select(d => d.Name));
            // Indices 0 and 1 rely on the order asserted above.
            rootDir.Items[0].State = DirectoryState.Reference;
            OBTARIX.DupeGuru.Base.Directory skip = rootDir.Items[1];
            skip.State = DirectoryState.Excluded;
            // A subfolder without a state of its own follows its parent.
            Assert.Equal(DirectoryState.Excluded, skip.Items.Single().State);

            Engine.Scan(app, false, 95);
            DuplicateGroup group = app.Results.Groups.Single();
            Assert.Equal(new[] { "a.png", "r.png" }, Names(group));
            Assert.Equal("r.png", Path.GetFileName(group.RefFile.Path));
            // The reference from a reference folder cannot be marked.
            Assert.True(group.RefFile.IsFromRefDir);
            Assert.Equal(HS.Controls.Tree.Base.CheckState.Disabled, group.RefFile.Marked);

            bool removed = false;
            // The handler must be attached before Remove, or the event is missed.
            rootDir.DirectoryRemoved += delegate { removed = true; };
            rootDir.Remove();
            Assert.True(removed);
            Assert.Empty(app.Directories.Items);
        }

        [Fact]
        public void PictureSmallerThanTheBlockGridGroupsWithItsCopy() {
            string folder = Engine.NewFolder();
            Engine.Draw(folder, "a.png", 5, Color.Red, Color.Blue);
            Engine.Draw(folder, "b.png", 5, Color.Red, Color.Blue);
            Engine.Draw(folder, "c.png", 5, Color.Green, Color.Yellow);
            App app = NewAppOn(folder);
            Engine.Scan(app, false, 95);
            Assert.Equal(new[] { "a.png", "b.png" }, Names(app.Results.Groups.Single()));
        }

        [Fact]
        public void ClearedPictureCacheMakesTheNextScanReadThePictures() {
            string folder = Engine.NewFolder();
            Engine.Draw(folder, "a.png", 40, Color.Red, Color.Blue);
            string b = Engine.Draw(folder, "b.png", 40, Color.Red, Color.Blue);
            App app = NewAppOn(folder);
            Engine.Scan(app, false, 95);
            Assert.Single(app.Results.Groups);
            // Restoring the old write time makes the redrawn b.png look unchanged, so the next
            // scan still groups it from cached data until the cache is cleared.
            DateTime written = File.GetLastWriteTimeUtc(b);
            Engine.Draw(folder, "b.png", 40, Color.Green, Color.Yellow);
            File.SetLastWriteTimeUtc(b, written);
            Engine.Scan(app, false, 95);
            Assert.Single(app.Results.Groups);
            app.ClearPicureCache();
            Engine.Scan(app, false, 95);
            Assert.Empty(app.Results.Groups);
        }
    }
}
