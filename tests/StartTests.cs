using System.IO;
using System.Reflection;
using Xunit;
using dupeGuru_PE;

namespace Tests {
    public class StartTests {
        [Fact]
        public void AppLoadsAndSavesFromAnEmptyAppDataFolder() {
            // The test never creates "data", so loading must cope with a missing folder and saving
            // must create it.
            string appdata = Path.Combine(Engine.NewFolder(), "data");
            App app = Engine.NewApp(appdata);
            app.LoadIgnoreList();
            app.Load();
            Assert.Empty(app.Results.Groups);
            Assert.StartsWith("0 / 0", app.Results.StatLine);
            app.Quit();
            app.SaveIgnoreList();
            app.Save();
            foreach (string name in new[] { "ignore_list.json", "last_results.json", "picture_cache.json" })
                Assert.True(File.Exists(Path.Combine(appdata, name)), name);
            // A second app reads the files the first one wrote back.
            App second = Engine.NewApp(appdata);
            second.LoadIgnoreList();
            second.Load();
            Assert.Empty(second.Results.Groups);
        }

        [Fact]
        public void PreferencesHaveDefaultsWithoutFileAndSurviveSaveAndLoad() {
            // Points the private static _appdata field of Program at a fresh folder, so the
            // defaults below come from no earlier file.
            typeof(Program).GetField("_appdata", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Engine.NewFolder());
            Preferences pref = new Preferences();
            pref.Load();
            Assert.Equal(95, pref.FilterHardness);
            Assert.False(pref.MatchScaled);
            Assert.Equal(new[] { 180, 220, 75, 100, 80, 100, 100, 60, 100 }, pref.ColumnWidths);
            pref.FilterHardness = 70;
            pref.MatchScaled = true;
            pref.ColumnWidths[3] = 123;
            // Seven is more than Preferences keeps, so the two oldest must drop out.
            for (int i = 0; i < 7; i++)
                pref.AddRecentDirectory("/pictures/" + i);
            pref.Save();
            Preferences loaded = new Preferences();
            loaded.Load();
            Assert.Equal(70, loaded.FilterHardness);
            Assert.True(loaded.MatchScaled);
            Assert.Equal(123, loaded.ColumnWidths[3]);
            // Newest first, as many as Preferences keeps.
            Assert.Equal(new[] { "/pictures/6", "/pictures/5", "/pictures/4", "/pictures/3", "/pictures/2" }, loaded.RecentDirectories);
        }
    }
}
