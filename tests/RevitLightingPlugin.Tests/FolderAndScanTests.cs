/*
 * Tests four file-backed parts: the luminaire catalogue JSON under ApplicationData, the singleton
 * FolderSettings that saves folder lists to a config file, the FileScanner that walks those
 * folders, and RoomMatcher, which pairs primary files with secondary ones by name. FileScanner
 * reads its folders from FolderSettings.GetInstance() and writes counts back into it. For that
 * reason the settings tests and the scanner tests share one collection, which stops xUnit from
 * running them in parallel against the same state. Each test prepares the disk state it needs,
 * because the files sit in the user profile and outlast a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Antennas;
using App.Folders;
using Newtonsoft.Json;
using RevitLightingPlugin.Models;
using Xunit;
using Strings = Localization.Strings;

namespace RevitLightingPlugin.Tests
{
    /// <summary>
    /// Sharing a collection with the logger tests makes xUnit run these tests serially with them.
    /// </summary>
    [Collection("FileLogger")]
    public class LuminaireRepositoryTests
    {
        private static readonly string DbPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RevitLightingPlugin", "luminaires_database.json");

        [Fact]
        public void SeedsCatalogueThenAddsUpdatesAndRemoves()
        {
            // Removing the file makes the repository seed its built-in catalogue, with ids 1 to
            // 10.
            if (File.Exists(DbPath))
                File.Delete(DbPath);
            var repo = new LuminaireRepository();
            Assert.Equal(Enumerable.Range(1, 10), repo.GetAll().Select(l => l.Id));

            // Add ignores the given Id and assigns the highest id plus one, here 11. Update with
            // an unknown id changes nothing, so the count stays 11.
            repo.Add(new LuminaireInfo { Id = 99, Nom = "New" });
            Assert.Equal("New", repo.GetAll().Single(l => l.Id == 11).Nom);
            repo.Update(new LuminaireInfo { Id = 11, Nom = "Renamed" });
            repo.Update(new LuminaireInfo { Id = 500, Nom = "Ghost" });
            List<LuminaireInfo> all = repo.GetAll();
            Assert.Equal(11, all.Count);
            Assert.Equal("Renamed", all.Single(l => l.Id == 11).Nom);

            // Removing an unknown id is ignored. A fresh repository reads the same list, so every
            // change reaches the disk.
            repo.Remove(3);
            repo.Remove(11);
            repo.Remove(404);
            Assert.Equal(Enumerable.Range(1, 10).Where(i => i != 3), new LuminaireRepository().GetAll().Select(l => l.Id));

            // The repository rereads the file on each call. After this rewrite Add gives 7 + 1 =
            // 8, and GetAll returns the ids in ascending order even though the file holds 7 before
            // 2.
            File.WriteAllText(DbPath, "[{\"Id\": 7}, {\"Id\": 2}]");
            repo.Add(new LuminaireInfo());
            Assert.Equal(new[] { 2, 7, 8 }, repo.GetAll().Select(l => l.Id));
        }

        [Fact]
        public void UnreadableFileReadsAsEmpty()
        {
            var repo = new LuminaireRepository();
            // Malformed JSON reads as empty, but Add and Remove throw and leave the file text
            // unchanged.
            File.WriteAllText(DbPath, "{ not json");
            Assert.Empty(repo.GetAll());
            Assert.ThrowsAny<JsonException>(() => repo.Add(new LuminaireInfo()));
            Assert.ThrowsAny<JsonException>(() => repo.Remove(1));
            Assert.Equal("{ not json", File.ReadAllText(DbPath));

            // A JSON null or an empty file also reads as empty, and Add on a null file starts
            // numbering at 1.
            File.WriteAllText(DbPath, "null");
            Assert.Empty(repo.GetAll());
            repo.Add(new LuminaireInfo { Nom = "Only" });
            Assert.Equal(1, Assert.Single(repo.GetAll()).Id);
            File.WriteAllText(DbPath, string.Empty);
            Assert.Empty(new LuminaireRepository().GetAll());
        }
    }

    /// <summary>
    /// FolderSettings is one shared instance; this collection keeps its tests and the scanner tests
    /// from running at the same time.
    /// </summary>
    [Collection("FolderSettings")]
    public class FolderSettingsTests
    {
        internal static readonly string Home = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Strings.EA());
        private static readonly string ConfigPath = Path.Combine(Home, Strings.Lk());

        /// <summary>
        /// Reads the saved config straight from disk, so tests check what was written and not only
        /// the object in memory.
        /// </summary>
        private static ProjectData OnDisk()
        {
            return JsonConvert.DeserializeObject<ProjectData>(File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void FirstLoadWritesDefaultsAndLaterLoadReadsFile()
        {
            FolderSettings settings = FolderSettings.GetInstance();
            // With no config file, Load builds defaults whose first header folder is Home and
            // writes them to disk.
            File.Delete(ConfigPath);
            settings.Load();
            Assert.Equal(Home, settings.GetSettings().Report.Headers[0]);
            Assert.Empty(settings.GetSettings().Report.Footers);
            Assert.Equal(settings.GetSettings().Report.Headers, OnDisk().Report.Headers);

            // An empty file also falls back to the defaults, but the file is not rewritten.
            File.WriteAllText(ConfigPath, string.Empty);
            settings.Load();
            Assert.Equal(Home, settings.GetSettings().Report.Headers[0]);
            Assert.Equal(string.Empty, File.ReadAllText(ConfigPath));

            var stored = new ProjectData { ProjectName = "P2" };
            stored.Report.Footers.Add("/x");
            stored.Dimensions.MatchFiles = true;
            // A stored file is taken as is: its empty header list is not merged with the defaults.
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(stored));
            settings.Load();
            Assert.Equal("P2", settings.GetSettings().ProjectName);
            Assert.Equal(new[] { "/x" }, settings.GetSettings().Report.Footers);
            Assert.Empty(settings.GetSettings().Report.Headers);
            Assert.True(settings.GetSettings().Dimensions.MatchFiles);
        }

        [Fact]
        public void AddsAndRemovesFoldersOfBothLists()
        {
            FolderSettings settings = FolderSettings.GetInstance();
            settings.ResetToDefaults();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string missing = Path.Combine(dir, "missing");
            // Each path is offered twice, along with a folder that does not exist and a null. Only
            // the existing folder is kept, once in each list, and every change is saved.
            foreach (string path in new[] { dir, dir, missing, null })
            {
                settings.AddDirectory(path);
                settings.AddSecondaryDirectory(path);
            }
            Assert.Equal(new[] { Home, dir }, OnDisk().Report.Headers);
            Assert.Equal(new[] { dir }, OnDisk().Report.Footers);

            settings.RemoveDirectory(dir);
            settings.RemoveSecondaryDirectory(dir);
            // Removing a path that was never added does nothing, and Home stays.
            settings.RemoveDirectory(missing);
            Assert.Equal(new[] { Home }, OnDisk().Report.Headers);
            Assert.Empty(OnDisk().Report.Footers);
            Assert.Equal(new[] { Home }, settings.GetSettings().Report.Headers);
        }

        [Fact]
        public void ReplaceStoresGivenSettingsAndResetRestoresDefaults()
        {
            FolderSettings settings = FolderSettings.GetInstance();
            var mine = new ProjectData();
            mine.Report.Headers.Add("/nowhere");
            // ReplaceSettings keeps the given instance itself and saves it; ResetToDefaults swaps
            // in a new default instance and saves that instead.
            settings.ReplaceSettings(mine);
            Assert.Same(mine, settings.GetSettings());
            Assert.Equal(new[] { "/nowhere" }, OnDisk().Report.Headers);

            settings.ResetToDefaults();
            Assert.NotSame(mine, settings.GetSettings());
            Assert.Equal(Home, settings.GetSettings().Report.Headers[0]);
            Assert.DoesNotContain("/nowhere", OnDisk().Report.Headers);
        }
    }

    [Collection("FolderSettings")]
    public class FileScannerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own temporary
        /// folder.
        /// </summary>
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private string Put(string folder, string name, string text = "")
        {
            Directory.CreateDirectory(Path.Combine(root, folder));
            string path = Path.Combine(root, folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ScanSearchesFoldersRecursivelyReportsStepsAndStoresCounts()
        {
            // Sets up two primary files, one of them nested, plus a file with another name that
            // must be skipped; the header list also names a folder that does not exist.
            string top = Put("a", Strings.ez());
            string nested = Put(Path.Combine("a", "sub"), Strings.ez());
            Put("a", "other.txt");
            string secondary = Put("b", Strings.FA());
            string a = Path.Combine(root, "a"), b = Path.Combine(root, "b"), gone = Path.Combine(root, "gone");
            var data = new ProjectData();
            data.Report.Headers.AddRange(new[] { a, gone });
            data.Report.Footers.Add(b);
            FolderSettings.GetInstance().ReplaceSettings(data);

            var steps = new List<string>();
            var scanner = new FileScanner();
            // The listener sees one step per configured folder across both lists, the missing
            // folder included, so the total is 3.
            scanner.AddProgressListener((current, total, item) => steps.Add(current + "/" + total + " " + item));
            ScanResult result = scanner.ScanFiles();

            Assert.Equal(new[] { "1/3 " + Strings.ey() + a, "2/3 " + Strings.ey() + gone, "3/3 " + Strings.eZ() + b }, steps);
            // The nested file is found, so the search is recursive; the file order is not fixed,
            // hence the sorting.
            Assert.Equal(new[] { top, nested }.OrderBy(p => p), result.PrimaryFiles().OrderBy(p => p));
            Assert.Equal(new[] { secondary }, result.SecondaryFiles());
            Assert.Equal(3, result.TotalFiles());
            // MatchFiles is left unset here, and no pairs are produced.
            Assert.Empty(result.Matches());
            OutputSettings output = FolderSettings.GetInstance().GetSettings().Output;
            // The scan writes its results into the shared settings: 2, 1 and 0 line up with the
            // primary, secondary and match counts.
            Assert.Equal(new[] { 2, 1, 0 }, new[] { output.MemberType, output.RemainingDownloads, output.RemainingConversions });
        }

        [Fact]
        public void HeaderAndExtensionChecks()
        {
            var scanner = new FileScanner();
            // The marker counts even when upper-cased and indented on the second line, but on the
            // eleventh line it is not found. A path with no file behind it fails both checks
            // instead of throwing.
            string early = Put("h", "early.FA", "x\n   " + Strings.On().ToUpper() + " rest");
            string late = Put("h", "late.txt", string.Join("\n", Enumerable.Repeat("x", 10)) + "\n" + Strings.On());
            string missing = Path.Combine(root, "h", "missing" + Strings.Fa());
            Assert.True(scanner.HasMatchingHeader(early));
            Assert.False(scanner.HasMatchingHeader(late));
            Assert.False(scanner.HasMatchingHeader(missing));
            Assert.True(scanner.HasExpectedExtension(early));
            Assert.False(scanner.HasExpectedExtension(late));
            Assert.False(scanner.HasExpectedExtension(missing));
        }
    }

    public class RoomMatcherTests
    {
        private static readonly List<string> Targets = new List<string> { "/s/office_2.FA", "/s/LOBBY12399.FA", "/s/lobby12345.FA", "/s/Depot.FA" };

        [Fact]
        public void MatchFilesTakesFirstSimilarTarget()
        {
            // MatchFiles takes the first target whose name is close enough, so Lobby12345 pairs
            // with LOBBY12399 even though lobby12345 comes later. Names that share only seven of
            // ten letters stay unpaired.
            Dictionary<string, string> pairs = RoomMatcher.MatchFiles(
                new List<string> { "/p/Office.ez", "/p/Lobby12345.ez", "/p/abcdefghij.ez" },
                Targets.Concat(new[] { "/s/abcdefgxyz.FA" }).ToList());
            Assert.Equal("/s/office_2.FA", pairs["/p/Office.ez"]);
            Assert.Equal("/s/LOBBY12399.FA", pairs["/p/Lobby12345.ez"]);
            Assert.False(pairs.ContainsKey("/p/abcdefghij.ez"));
        }

        [Fact]
        public void FindBestMatchTakesClosestAboveThreshold()
        {
            // FindBestMatch prefers the closest name, here an exact match apart from case; between
            // two equally distant targets, the earlier one wins. It rejects office_2 for Office,
            // which MatchFiles accepted, so its bar is stricter.
            Assert.Equal("/s/lobby12345.FA", RoomMatcher.FindBestMatch("/p/Lobby12345.ez", Targets));
            Assert.Equal("/s/LOBBY12399.FA", RoomMatcher.FindBestMatch("/p/Lobby12345.ez", Targets.Take(2).Append("/s/lobby12388.FA").ToList()));
            Assert.Null(RoomMatcher.FindBestMatch("/p/Office.ez", Targets));
            Assert.Null(RoomMatcher.FindBestMatch("/p/abcdefghij.ez", new List<string> { "/s/abcdefgxyz.FA" }));
        }
    }
}
