using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HS.Controls.Tree.Base;
using Xunit;
using dupeGuru_PE;
using DuplicateGroup = OBTARIX.DupeGuru.Base.DuplicateGroup;

namespace Tests {
    /// <summary>
    /// After a scan of a group of three copies of one picture at three sizes and a group of two.
    /// </summary>
    public class ResultsTests {
        private string _folder = Engine.NewFolder();
        private string _appdata = Engine.NewFolder();
        private App _app;

        public ResultsTests() {
            Engine.Draw(_folder, "a40.png", 40, Color.Red, Color.Blue);
            Engine.Draw(_folder, "a80.png", 80, Color.Red, Color.Blue);
            Engine.Draw(_folder, "a160.png", 160, Color.Red, Color.Blue);
            Engine.Draw(_folder, "g40.png", 40, Color.Green, Color.Yellow);
            Engine.Draw(_folder, "g80.png", 80, Color.Green, Color.Yellow);
            _app = Engine.NewApp(_appdata);
            _app.AddDirectory(_folder);
            Engine.Scan(_app, true, 95);
        }

        private static long SizeOnDisk(object file) {
            return new FileInfo(((DuplicateFile)file).Path).Length;
        }

        private DuplicateGroup GroupOf(int count) {
            return _app.Results.Groups.Single(g => g.Count == count);
        }

        [Fact]
        public void ModelsShowGroupsWithTheirDuplicatesAndTheFlatDuplicates() {
            ResultsModel model = new ResultsModel();
            TreePath root = new TreePath();
            Assert.Equal(2, model.GetChildrenCount(root));
            List<DuplicateFile> refs = model.GetChildren(root).Cast<DuplicateFile>().ToList();
            Assert.All(refs, f => Assert.True(f.IsReference));
            Assert.Equal(new[] { 2, 1 }, refs.Select(r => model.GetChildrenCount(new TreePath(root, r))).OrderByDescending(c => c));
            TreePath groupPath = new TreePath(root, refs[0]);
            DuplicateFile dupe = model.GetChildren(groupPath).Cast<DuplicateFile>().First();
            Assert.Equal(0, model.GetChildrenCount(new TreePath(groupPath, dupe)));
            Assert.Equal(refs[0].Group.dupes.Count.ToString(), refs[0].DupeCount);

            PowerMarkerModel powerMarker = new PowerMarkerModel();
            Assert.Equal(3, powerMarker.GetChildrenCount(root));
            Assert.All(powerMarker.GetChildren(root).Cast<DuplicateFile>(), f => Assert.False(f.IsReference));
        }

        [Fact]
        public void SortBySizeBothWaysInBothModels() {
            foreach (BaseModel model in new BaseModel[] { new ResultsModel(), new PowerMarkerModel() }) {
                int changes = 0;
                model.StructureChanged += delegate { changes++; };
                model.Sort(2, true);
                List<long> sizes = model.GetChildren(new TreePath()).Cast<object>().Select(SizeOnDisk).ToList();
                Assert.Equal(sizes.OrderBy(s => s), sizes);
                model.Sort(2, false);
                sizes = model.GetChildren(new TreePath()).Cast<object>().Select(SizeOnDisk).ToList();
                Assert.Equal(sizes.OrderByDescending(s => s), sizes);
                Assert.NotEqual(sizes.First(), sizes.Last());
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void DeltaValuesShowADuplicateAgainstItsReference() {
            DuplicateFile dupe = (DuplicateFile)GroupOf(3).dupes[0];
            Assert.DoesNotMatch("^[+-]", dupe.Size);
            _app.Results.DeltaValues = true;
            Assert.Matches("^[+-][0-9]+ KB$", dupe.Size);
            Assert.Matches("^[+-][0-9]+:[0-9]{2}:[0-9]{2}$", dupe.Modification);
            _app.Results.DeltaValues = false;
            Assert.Matches("^[0-9]+ KB$", dupe.Size);
        }

        [Fact]
        public void MarkingLeavesReferencesOutAndKeepsTheCount() {
            DuplicateGroup group = GroupOf(3);
            int events = 0;
            group.dupes[0].MarkStatusChanged += delegate { events++; };
            group.RefFile.Marked = CheckState.Checked;
            Assert.Equal(CheckState.Disabled, group.RefFile.Marked);
            group.dupes[0].Marked = CheckState.Checked;
            Assert.Equal(CheckState.Checked, group.dupes[0].Marked);
            Assert.Equal(1, events);
            Assert.Equal(1, _app.Results.MarkedCount);
            Assert.StartsWith("1 / 3", _app.Results.StatLine);
            _app.Results.MarkInvert();
            Assert.Equal(2, _app.Results.MarkedCount);
            Assert.Equal(CheckState.Unchecked, group.dupes[0].Marked);
            _app.Results.MarkAll();
            Assert.Equal(3, _app.Results.MarkedCount);
            _app.Results.MarkNone();
            Assert.Equal(0, _app.Results.MarkedCount);
            Assert.Equal(CheckState.Unchecked, group.dupes[1].Marked);
        }

        [Fact]
        public void MakeRefSwapsTheReference() {
            DuplicateGroup group = GroupOf(3);
            OBTARIX.DupeGuru.Base.DuplicateFile oldRef = group.RefFile, dupe = group.dupes[1];
            _app.Results.MakeRef(dupe);
            Assert.Same(dupe, group.RefFile);
            Assert.Contains(oldRef, group.dupes);
            Assert.Contains(oldRef, _app.Results.Dupes);
            Assert.DoesNotContain(dupe, _app.Results.Dupes);
        }

        [Fact]
        public void RemovingLeavesNoGroupOfOne() {
            DuplicateGroup pair = GroupOf(2), three = GroupOf(3);
            _app.Results.RemoveDuplicate(pair.dupes[0]);
            Assert.DoesNotContain(pair, _app.Results.Groups);
            OBTARIX.DupeGuru.Base.DuplicateFile oldRef = three.RefFile;
            _app.Results.RemoveDuplicate(oldRef);
            Assert.Equal(2, three.Count);
            Assert.NotSame(oldRef, three.RefFile);
            Assert.Single(three.dupes);
            Assert.Equal(three.dupes, _app.Results.Dupes);
        }

        [Fact]
        public void RenameRenamesOnDiskAndRefusesABadName() {
            DuplicateFile dupe = (DuplicateFile)GroupOf(2).dupes[0];
            string other = Path.GetFileName(GroupOf(2).RefFile.Path);
            Assert.True(dupe.Rename("renamed.png"));
            Assert.Equal("renamed.png", dupe.Name);
            Assert.True(File.Exists(Path.Combine(_folder, "renamed.png")));
            Assert.False(dupe.Rename(""));
            Assert.False(dupe.Rename(other));
            Assert.Equal(Path.Combine(_folder, "renamed.png"), dupe.Path);
            // A refused rename, and Dupes locking again inside its own lock, leave the engine lock
            // free for a scan on another thread.
            Assert.Equal(3, _app.Results.Dupes.Count);
            Assert.True(Task.Run(() => _app.Scan()).Wait(60000));
        }

        [Fact]
        public void ResultsAndMarksComeBackAfterSaveAndLoad() {
            GroupOf(3).dupes[1].Marked = CheckState.Checked;
            _app.Save();
            App second = Engine.NewApp(_appdata);
            second.Load();
            Assert.Equal(new[] { 2, 3 }, second.Results.Groups.Select(g => g.Count).OrderBy(c => c));
            Assert.Equal(1, second.Results.MarkedCount);
            DuplicateGroup group = second.Results.Groups.Single(g => g.Count == 3);
            Assert.Equal(CheckState.Checked, group.dupes[1].Marked);
        }
    }
}
