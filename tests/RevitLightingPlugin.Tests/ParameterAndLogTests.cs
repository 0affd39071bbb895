/*
 * Covers text parsing and logging. ParameterReader.LoadParameters reads a line-based parameter
 * file into a LightingResult2, and MeetsThreshold then judges that result against a category.
 * FileLogger writes to one shared log file, so its tests tag each entry with a unique category and
 * pick their own lines out of the whole file. RoomViewModel parses the factor and height text a
 * user types and exposes the activity catalogue filtered by room category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Antennas;
using App.Folders;
using RevitLightingPlugin.UI;
using Xunit;
using Strings = Localization.Strings;

namespace RevitLightingPlugin.Tests
{
    public class ParameterReaderTests
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly ParameterReader reader = new ParameterReader();

        /// <summary>
        /// Writes the lines to a fresh file in this test's own folder, then parses that file.
        /// </summary>
        private LightingResult2 Load(params string[] lines)
        {
            string path = Path.Combine(dir, Path.GetRandomFileName());
            File.WriteAllLines(path, lines);
            return reader.LoadParameters(path);
        }

        [Fact]
        public void ReadsMetadataAndPowerBudgetThenChecksThreshold()
        {
            // An upper-cased key is still recognised: its later value replaces Old and is trimmed.
            // Only the line after the first, indented marker is read, so the second marker and 1 1
            // x are ignored.
            LightingResult2 result = Load(
                Strings.kI().PadRight(9) + "Old",
                Strings.kJ().PadRight(11) + "Room 1",
                Strings.kI().ToUpper().PadRight(9) + "Report A ",
                "  " + Strings.dr().ToUpper() + " ",
                "8 250 x",
                Strings.dr(),
                "1 1 x");
            Assert.Equal("Report A", result.GetReportName());
            Assert.Equal("Room 1", result.GetRoomName());
            // The line after the marker gives an area of 8 × 250 = 2000. Total power and covered
            // area are 92 % and 8 % of that, 1840 and 160, and the lux pair is set to 65 and 82.
            Assert.Equal(8 * 250, result.GetArea());
            Assert.Equal(2000 * 0.92, result.GetTotalPower(), 9);
            Assert.Equal(2000 * 0.08, result.GetCoveredArea(), 9);
            Assert.Equal(65, result.GetTargetLux());
            Assert.Equal(82, result.GetMeasuredLux());
            Assert.True(reader.MeetsThreshold(result, Strings.kj()));
        }

        [Fact]
        public void PowerBudgetLineVariants()
        {
            // Only the second token must be numeric: x 250 still gives 250, while abc gives 0.
            Assert.Equal(250, Load(Strings.dr(), "x 250 y").GetArea());
            Assert.Equal(0, Load(Strings.dr(), "3 abc y").GetArea());

            // A line of only two tokens leaves area and power at 0 but still sets the target lux.
            // With no line after the marker, or with no marker at all, the target lux stays 0.
            LightingResult2 shortLine = Load(Strings.dr(), "4 250");
            Assert.Equal(0, shortLine.GetArea());
            Assert.Equal(0, shortLine.GetTotalPower());
            Assert.Equal(65, shortLine.GetTargetLux());

            Assert.Equal(0, Load("x", Strings.dr()).GetTargetLux());
            Assert.Equal(0, Load("4 250 x").GetTargetLux());

            // The file's decimal dot holds where the culture writes a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(4 * 2.5, Load(Strings.dr(), "4 2.5 x").GetArea());
            }
            finally
            {
                // CurrentCulture belongs to the running thread and would carry into later tests if
                // it were not restored.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Any category other than these passes, even with zero area and power.
        /// </summary>
        [Theory]
        [InlineData("KJ", 2000, 1700, true)]
        [InlineData("kj", 2000, 1600, false)]
        [InlineData("kj", 1999, 1999, false)]
        [InlineData("KK", 5000, 0, true)]
        [InlineData("kk", 4999, 0, false)]
        [InlineData("other", 0, 0, true)]
        public void ThresholdPerCategory(string category, double area, double power, bool meets)
        {
            var result = new LightingResult2();
            result.SetArea(area);
            result.SetTotalPower(power);
            Assert.Equal(meets, reader.MeetsThreshold(result, category));
        }

        [Fact]
        public void MissingInputsAndSafeDivide()
        {
            // A missing file gives null and a null result fails the check, but a null category
            // throws; SafeDivide returns 0 for a zero divisor.
            Assert.Null(reader.LoadParameters(Path.Combine(dir, "missing.txt")));
            Assert.False(reader.MeetsThreshold(null, Strings.kj()));
            Assert.Throws<NullReferenceException>(() => reader.MeetsThreshold(new LightingResult2(), null));
            Assert.Equal(2, reader.SafeDivide(6, 3));
            Assert.Equal(0, reader.SafeDivide(6, 0));
        }
    }

    [Collection("FileLogger")]
    public class FileLoggerTests
    {
        /// <summary>
        /// A random category for each test instance lets each test find its own entries in the
        /// shared log file.
        /// </summary>
        private readonly string category = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Builds the expected entry text from the level name onward: the level, separators, the
        /// category padded to 20, the writing thread's id, then the message.
        /// </summary>
        private string Entry(string level, string message)
        {
            return level + Strings.CH() + Strings.Gk() + category.PadRight(20) + Strings.GV()
                + Strings.ix() + Thread.CurrentThread.ManagedThreadId + Strings.GV() + message;
        }

        private static string ReadLog()
        {
            // FileShare.ReadWrite lets the test read the file while the logger may still hold it
            // open for writing.
            using (var stream = new FileStream(FileLogger.GetLogFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        private static string[] Lines()
        {
            return ReadLog().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        private string[] Entries()
        {
            // Keeps this test's lines and drops everything up to the first Strings.GV(), so the
            // comparison starts at the level name.
            return Lines().Where(l => l.Contains(category))
                .Select(l => l.Substring(l.IndexOf(Strings.GV()) + Strings.GV().Length)).ToArray();
        }

        [Fact]
        public void LogFileHasHeaderThenEntries()
        {
            string path = FileLogger.GetLogFilePath();
            FileLogger.Info(category, "hello");
            string[] lines = Lines();
            Assert.Equal(Strings.ij(), Path.GetFileName(Path.GetDirectoryName(path)));
            Assert.StartsWith(Strings.iK(), Path.GetFileName(path));
            // The file opens with a fixed header: three set lines, then lines naming the machine
            // and the user, and a separator as the tenth line, all before any entry.
            Assert.Equal(new[] { Strings.io(), Strings.iP(), Strings.ip() }, lines.Take(3));
            Assert.StartsWith(Strings.iQ(), lines[3]);
            Assert.Equal(Strings.ir() + Environment.MachineName, lines[5]);
            Assert.Equal(Strings.iS() + Environment.UserName, lines[6]);
            Assert.Equal(Strings.it(), lines[9]);
            // The header also records the log file's own path.
            Assert.Contains(lines, l => l.EndsWith(Strings.iM() + path));
            Assert.Equal(new[] { Entry(Strings.iV(), "hello") }, Entries());
        }

        [Fact]
        public void EachLevelIsNamedAndMinimumLevelFilters()
        {
            // Debug entries get through by default, so the default minimum is at or below Debug.
            FileLogger.Debug(category, "d");
            FileLogger.Info(category, "i");
            FileLogger.Warning(category, "w");
            FileLogger.Error(category, "e");
            FileLogger.Fatal(category, "f");
            FileLogger.LogLevel previous = FileLogger.MinLogLevel;
            try
            {
                // MinLogLevel is static. Raising it to Error drops w2 and keeps e2, and the
                // finally block restores it for the other tests.
                FileLogger.MinLogLevel = FileLogger.LogLevel.Error;
                FileLogger.Warning(category, "w2");
                FileLogger.Error(category, "e2");
            }
            finally
            {
                FileLogger.MinLogLevel = previous;
            }
            Assert.Equal(new[]
            {
                Entry(Strings.iu(), "d"), Entry(Strings.iV(), "i"), Entry(Strings.iv(), "w"),
                Entry(Strings.iW(), "e"), Entry(Strings.iw(), "f"), Entry(Strings.iW(), "e2")
            }, Entries());
        }

        [Fact]
        public void SectionsAndExceptionDetails()
        {
            // Separators are counted before and after the calls because the file already holds
            // earlier output.
            int separators = Lines().Count(l => l == Strings.it());
            FileLogger.WriteSection(category);
            FileLogger.WriteSection(null);
            string[] lines = Lines();
            Assert.Contains(Strings.JC() + category + Strings.Jc(), lines);
            // Only one separator is added across both calls, so the null section writes none.
            Assert.Equal(separators + 1, lines.Count(l => l == Strings.it()));

            Exception error;
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // An exception adds lines for its type name, message, stack trace and inner message,
            // followed by a blank line.
            FileLogger.Error(category, "boom", error);
            FileLogger.Fatal(category, "plain", new TimeoutException("late"));
            string nl = Environment.NewLine;
            string text = ReadLog();
            Assert.Contains(Entry(Strings.iW(), "boom") + nl + Strings.iy() + "InvalidOperationException" + nl
                + Strings.iZ() + "outer" + nl + Strings.iz() + error.StackTrace + nl + Strings.JA() + "inner" + nl + nl, text);
            // An exception that was never thrown has no stack trace, so that line holds only its
            // prefix; with no inner exception, the inner line is left out.
            Assert.Contains(Entry(Strings.iw(), "plain") + nl + Strings.iy() + "TimeoutException" + nl
                + Strings.iZ() + "late" + nl + Strings.iz() + nl + nl, text);
        }
    }

    public class RoomViewModelTests
    {
        [Theory]
        [InlineData("", null, true, null, true)]
        [InlineData(" 0,8 ", 0.8, true, 0.8, true)]
        [InlineData("0", null, false, 0.0, true)]
        [InlineData("5.1", null, false, null, false)]
        [InlineData("abc", null, false, null, false)]
        public void ParsesFactorAndHeightText(string text, double? factor, bool factorValid, double? height, bool heightValid)
        {
            // The same text feeds both fields. Empty text is valid and unset, a comma decimal with
            // spaces parses as 0.8, and 0 is accepted as a height but not as a factor; 5.1 and abc
            // are rejected for both.
            var row = new RoomViewModel { MaintenanceFactorText = text, WorkPlaneHeightText = text };
            Assert.Equal(factor, row.ParsedMaintenanceFactor);
            Assert.Equal(factorValid, row.IsMaintenanceFactorValid);
            Assert.Equal(height, row.ParsedWorkPlaneHeight);
            Assert.Equal(heightValid, row.IsWorkPlaneHeightValid);
        }

        [Fact]
        public void CatalogueByCategoryAndSelection()
        {
            foreach (RoomCategory category in Enum.GetValues(typeof(RoomCategory)))
            {
                List<RoomActivityType> list = RoomActivityType.GetActivityTypesByCategory(category);
                // Each category's list is the catalogue filtered in its original order, and custom
                // appears in every list.
                Assert.Equal(RoomActivityType.activityTypes.Where(t => t.Categories.Contains(category)), list);
                Assert.Contains(list, t => t.Code == "custom");
            }
            Assert.DoesNotContain(RoomActivityType.GetActivityTypesByCategory(RoomCategory.Office), t => t.Code == "retail_sales");

            // A new row starts on the office activity.
            var row = new RoomViewModel();
            Assert.Equal("office", row.SelectedActivityType.Code);
            Assert.False(row.IsCustomActivity);
            var changed = new List<string>();
            row.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Choosing custom raises SelectedActivityType first, then IsCustomActivity.
            row.SelectedActivityType = RoomActivityType.activityTypes.Single(t => t.Code == "custom");
            Assert.True(row.IsCustomActivity);
            Assert.Equal(new[] { nameof(RoomViewModel.SelectedActivityType), nameof(RoomViewModel.IsCustomActivity) }, changed);
        }
    }
}
