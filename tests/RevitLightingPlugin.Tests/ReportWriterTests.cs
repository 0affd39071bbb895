/*
 * Checks two report writers by writing into a temporary folder and reading the file back.
 * ReportWriter turns LuminaireResult lists into a semicolon-separated data file and a plain-text
 * summary. ReportWriter2 turns ReviewItem rooms into an HTML report. Exact lines or fragments are
 * compared, so column order, decimal places and totals are all fixed by these tests. Failures must
 * surface as a plain Exception whose message starts with a fixed prefix and whose InnerException
 * is the original cause.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Antennas;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    public class ReportWriterTests
    {
        /// <summary>
        /// A new list is built on every call. Acme is used and Beta is not, so both values of the
        /// last column appear. The values exercise rounding: 0.756 becomes "0.76" and 412.346
        /// becomes "412.35", while flux 2000.5 keeps its single decimal.
        /// </summary>
        private static List<LuminaireResult> Results() => new List<LuminaireResult>
        {
            new LuminaireResult { Fabricant = "Acme", Reference = "P60", FluxLumineux = 3600, Puissance = 36, CoefficientUtilisation = 0.756, CoefficientMaintenance = 0.8, AidePhotometrique = 412.346, EclairementMoyen = 420.5, Utilise = true },
            new LuminaireResult { Fabricant = "Beta", Reference = "D20", FluxLumineux = 2000.5, Puissance = 20, CoefficientUtilisation = 0.5, CoefficientMaintenance = 0.9, AidePhotometrique = 100, EclairementMoyen = 150, Utilise = false },
        };

        [Fact]
        public void DataFileHasHeaderAndOneRowPerResult()
        {
            using (var tmp = new TempDir())
            {
                ReportWriter.WriteDataFile(Results(), tmp["ez"]);

                // Each row follows property order, separated by ';'. Coefficients and the
                // photometric value get two decimals; flux, power and illuminance print in
                // shortest form. Only the final column changes with Utilise.
                Assert.Equal(new[]
                {
                    "eA",
                    "Acme;P60;3600;36;0.76;0.80;412.35;420.5;eb",
                    "Beta;D20;2000.5;20;0.50;0.90;100.00;150;eB",
                }, File.ReadAllLines(tmp["ez"]));
            }
        }

        [Fact]
        public void SummaryCountsUsedResultsAndTotalsAllOfThem()
        {
            using (var tmp = new TempDir())
            {
                ReportWriter.WriteSummaryReport(Results(), tmp["s.txt"]);
                string[] lines = File.ReadAllLines(tmp["s.txt"]);

                // The totals cover both results: 2 results, 1 used, flux 3600 + 2000.5 = 5600.5
                // and power 36 + 20 = 56.
                Assert.Contains("ee2", lines);
                Assert.Contains("eF1", lines);
                Assert.Contains("ef5600.5bq", lines);
                Assert.Contains("eG56", lines);
                // Each result's block starts with a heading line that joins Fabricant and
                // Reference. The eight lines after it hold flux, power, the two coefficients, the
                // photometric value, illuminance, a usage line and a blank separator.
                int acme = Array.IndexOf(lines, "ehAcmeChP60BG");
                Assert.Equal(new[] { "eI3600bq", "ei36", "eJ0.76bY", "ej0.80bY", "eK412.35bY", "ek420.5", "eLeM", "" }, lines.Skip(acme + 1).Take(8));
                // Beta's usage line, seven lines after its heading, must differ from Acme's
                // because Utilise is false.
                Assert.Equal("eLel", lines[Array.IndexOf(lines, "ehBetaChD20BG") + 7]);
            }
        }

        [Fact]
        public void BadPathErrorsAreWrappedWithTheCause()
        {
            // The GUID-named directory is never created, so both writers fail with
            // DirectoryNotFoundException.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.csv");
            // Assert.Throws matches the exact type, so the wrapper must be Exception itself and
            // not a subclass.
            var data = Assert.Throws<Exception>(() => ReportWriter.WriteDataFile(Results(), path));
            var summary = Assert.Throws<Exception>(() => ReportWriter.WriteSummaryReport(Results(), path));

            Assert.StartsWith("Erreur export CSV: ", data.Message);
            Assert.StartsWith("Erreur export CSV avec formules: ", summary.Message);
            Assert.IsType<DirectoryNotFoundException>(data.InnerException);
            Assert.IsType<DirectoryNotFoundException>(summary.InnerException);
            // The wrapper message is the prefix followed by the cause's own message.
            Assert.EndsWith(data.InnerException.Message, data.Message);
        }
    }

    public class ReportWriter2Tests
    {
        /// <summary>
        /// Builds a room through the item's setter-style methods. Density is power / area (120 / 12
        /// = 10, shown as "10.00"), and compliance is lux &gt;= required.
        /// </summary>
        private static ReviewItem Room(string name, string number, double power, int count, double area, double uniformity, double required, double lux, string remarks = null)
        {
            var item = new ReviewItem();
            item.RoomName(name);
            item.RoomNumber(number);
            item.TotalPower(power);
            item.LuminaireCount(count);
            item.RoomArea(area);
            item.PowerDensity(power / area);
            item.Uniformity(uniformity);
            item.RequiredIlluminance(required);
            item.AverageIlluminance(lux);
            item.IsCompliant(lux >= required);
            item.Remarks(remarks);
            return item;
        }

        private static string Write(TempDir tmp, List<ReviewItem> rooms)
        {
            ReportWriter2.WriteSummaryReport(rooms, tmp["r.html"]);
            return File.ReadAllText(tmp["r.html"]);
        }

        /// <summary>
        /// Finds the first row whose first cell is exactly the name; Singleline lets the lazy match
        /// span lines up to that row's &lt;/tr&gt;. It returns the inner text of every cell,
        /// including cells with attributes such as class='warning'.
        /// </summary>
        private static string[] Cells(string html, string name) =>
            Regex.Matches(Regex.Match(html, $"<tr>\\s*<td>{name}</td>.*?</tr>", RegexOptions.Singleline).Value, "<td[^>]*>(.*?)</td>")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void ReportListsRoomsCountsAndRecommendsForFailedRooms()
        {
            using (var tmp = new TempDir())
            {
                string html = Write(tmp, new List<ReviewItem>
                {
                    Room("Office", "101", 120, 4, 12, 0.65, 500, 520),
                    Room("Store", "102", 60, 2, 15, 0.4, 300, 250, "two more"),
                });

                // The expected order is name, number, power, count, density, area, uniformity,
                // required, average and status.
                Assert.Equal(new[] { "Office", "101", "120.0", "4", "10.00", "12.0", "0.65", "500", "520.0", "✅ СООТВЕТСТВУЕТ" }, Cells(html, "Office"));
                Assert.Equal(new[] { "Store", "102", "60.0", "2", "4.00", "15.0", "0.40", "300", "250.0", "❌ НЕ СООТВЕТСТВУЕТ" }, Cells(html, "Store"));
                Assert.Contains("<td class='warning'>", html);
                Assert.Contains("Всего помещений:</strong> 2<", html);
                Assert.Contains("Норматив соблюден:</strong> 1<", html);
                Assert.Contains("Норматив НЕ соблюден:</strong> 1<", html);
                // The expected totals are 120 + 60 = 180.0 W and 4 + 2 = 6 fixtures. Mean density
                // is (10 + 4) / 2 = 7.00 and mean illuminance is (520 + 250) / 2 = 385.0.
                Assert.Contains("мощность:</strong> 180.0 Вт<", html);
                Assert.Contains("Всего светильников:</strong> 6<", html);
                Assert.Contains("на помещение:</strong> 7.00 Вт/м²<", html);
                Assert.Contains("Средняя освещенность:</strong> 385.0 лк<", html);
                Assert.Contains("Рекомендации", html);
                Assert.Contains("соответствующих нормативу (1):", html);
                // A failing room is listed with its remarks in parentheses; the passing Office
                // must not appear.
                Assert.Contains("<li>Store (two more)</li>", html);
                Assert.DoesNotContain("<li>Office", html);
            }
        }

        [Fact]
        public void NoRecommendationsWhenEveryRoomPasses()
        {
            using (var tmp = new TempDir())
            {
                // 520 >= 500 passes, so the recommendations section is left out entirely even
                // though remarks are given.
                string html = Write(tmp, new List<ReviewItem> { Room("Office", "101", 120, 4, 12, 0.65, 500, 520, "ok") });

                Assert.Contains("Норматив НЕ соблюден:</strong> 0<", html);
                Assert.DoesNotContain("Рекомендации", html);
                Assert.DoesNotContain("<li>", html);
            }
        }

        [Fact]
        public void EmptyListIsAWrappedErrorAndWritesNothing()
        {
            using (var tmp = new TempDir())
            {
                // An empty list fails with an InvalidOperationException cause, and the report file
                // must not exist afterwards.
                var ex = Assert.Throws<Exception>(() => ReportWriter2.WriteSummaryReport(new List<ReviewItem>(), tmp["r.html"]));

                Assert.IsType<InvalidOperationException>(ex.InnerException);
                Assert.StartsWith("Ошибка при генерации отчета: ", ex.Message);
                Assert.False(File.Exists(tmp["r.html"]));
            }
        }
    }
}
