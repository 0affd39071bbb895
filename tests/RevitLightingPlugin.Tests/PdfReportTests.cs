/*
 * Builds one PDF report for four rooms per test class, reads the text of each page back, and
 * checks page order, contents entries and the failure lists. The fixture calls Item to assemble
 * each room as review data with rendered diagram and heatmap images. Generate writes the report
 * into a temporary folder and reads it back with iText's PdfReader. Text walks each page's content
 * stream and its form XObjects, and most checks run on whitespace-free copies of that text, so
 * layout wrapping and spacing never matter. The last test builds its own one-room report to cover
 * the all-passing case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Antennas;
using App.Folders;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using iTextSharp.text.pdf;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    /// <summary>
    /// Shared by every test in PdfReportTests through IClassFixture, so the report is rendered only
    /// once; the images and the PDF stay in tmp until Dispose removes the folder.
    /// </summary>
    public sealed class PdfReportFixture : IDisposable
    {
        private readonly TempDir tmp = new TempDir();
        public readonly List<string> Pages;

        public PdfReportFixture()
        {
            // Office passes at 600 lx against 500 and is the only room with two heights, 0.8 and
            // 0.0.
            var office = PdfReportTests.Item(tmp, "Office", "101", 500, 0.6, 600, 0.7, 4, 0.8, 0.0);
            // Store fails at 300 lx against 500, its uniformity 0.25 is below 0.5, and its glare
            // rating of 22 is above the limit of 19 with glare included.
            var store = PdfReportTests.Item(tmp, "Store", "102", 500, 0.5, 300, 0.25, 2, 0.8);
            store.IncludeGlare(true);
            store.GlareRating(22);
            store.MaxGlare(19);
            // Hall has an empty room number and passes on light, 250 against 200, but its
            // uniformity of 0.3 is below 0.4.
            var hall = PdfReportTests.Item(tmp, "Hall", "", 200, 0.4, 250, 0.3, 1, 0.8);
            // Attic has no heights and no fixtures, so it gets no criteria, no luminaire list and
            // keeps the default room values.
            var attic = PdfReportTests.Item(tmp, "Attic", "104", 500, 0.5, 0, 0, 0);
            // The argument order is the room order that the contents and page sets are expected to
            // follow.
            Pages = PdfReportTests.Generate(tmp, office, store, hall, attic);
        }

        public void Dispose() { tmp.Dispose(); }
    }

    public class PdfReportTests : IClassFixture<PdfReportFixture>
    {
        /// <summary>
        /// Raw page text with its line breaks, needed where the contents page is read line by line.
        /// </summary>
        private readonly List<string> pages;
        /// <summary>
        /// The same pages with all whitespace removed, searched for the marker strings.
        /// </summary>
        private readonly List<string> flat;

        public PdfReportTests(PdfReportFixture fixture)
        {
            pages = fixture.Pages;
            flat = pages.Select(Flat).ToList();
        }

        /// <summary>
        /// Removes every whitespace character, so a marker still matches when the layout splits it
        /// across lines.
        /// </summary>
        private static string Flat(string text) => Regex.Replace(text, @"\s", "");

        /// <summary>Built as LightingCalculationCommand does: room values from the first height, images from the renderers.</summary>
        internal static ReviewItem Item(TempDir tmp, string name, string number, int required, double requiredUniformity, double lux, double uniformity, int fixtures, params double[] heights)
        {
            var item = new ReviewItem();
            item.RoomName(name);
            item.RoomNumber(number);
            item.GridSpacing(1.0);
            item.RoomArea(20);
            item.RoomHeight(3);
            item.EffectiveFactor(0.9);
            item.Criteria(new List<Criterion>());
            // Only the room's 12 by 8 ft bounding box is used here, and all six grid points lie
            // inside it.
            var room = Img.Room(12, 8);
            foreach (double h in heights)
            {
                // All six points, three across and two deep, read the same lux, so a criterion's
                // minimum, maximum and average are all that one value.
                var points = Img.Grid(new[] { 2.0, 6, 10 }, new[] { 2.0, 6 }, (x, y) => lux);
                var c = new Criterion();
                c.Height(h);
                c.Illuminance(lux);
                c.MinimumIlluminance(lux);
                c.MaximumIlluminance(lux);
                c.Uniformity(uniformity);
                c.UniformityRatio(1);
                // The image names combine the room name and the height, so Office's two heights
                // get separate files.
                c.DiagramPath(RoomDiagramRenderer.RenderRoomDiagram(room, points, required, tmp[$"d{name}{h}.png"]));
                c.HeatmapPath(HeatmapRenderer.RenderHeatmap(points, name, required, tmp[$"h{name}{h}.png"], 600, 800));
                c.MeasurePoints(points);
                // Criterion compliance compares illuminance only; uniformity plays no part in it.
                c.IsCompliant(lux >= required);
                item.Criteria().Add(c);
            }
            // With zero fixtures the luminaire list, count and total power are never set, which is
            // how Attic ends up with none.
            if (fixtures > 0)
            {
                var f = new Finding();
                f.Name("Panel");
                f.Manufacturer("Acme");
                f.Reference("P60");
                f.Count(fixtures);
                // Flux is split so that every room totals 4000 lm: Office 4 x 1000, Store 2 x
                // 2000, Hall 1 x 4000.
                f.LuminousFlux(4000.0 / fixtures);
                f.Power(36);
                f.ColorTemperature(4000);
                item.Luminaires(new List<Finding> { f });
                item.LuminaireCount(fixtures);
                item.TotalPower(36 * fixtures);
            }
            // Room values are copied only when there is at least one height; otherwise they keep
            // the ReviewItem defaults, and the compliance check below compares that default with
            // the requirement.
            if (heights.Length > 0)
            {
                item.Illuminance(lux);
                item.Uniformity(uniformity);
            }
            item.RequiredIlluminance(required);
            item.RequiredUniformity(requiredUniformity);
            item.ActivityName("Work");
            item.IsCompliant(item.Illuminance() >= required);
            // Office, for example, has 4 x 36 = 144 W spread over the 20 m² room area.
            item.PowerDensity(item.TotalPower() / item.RoomArea());
            item.Energy(EnergyCalculator.Calculate(item.TotalPower(), item.RoomArea(), new LightingCalculator()));
            return item;
        }

        /// <summary>
        /// Writes report.pdf into tmp and returns one text string per page, index 0 being page 1;
        /// the reader is closed before returning so the folder can be deleted later.
        /// </summary>
        internal static List<string> Generate(TempDir tmp, params ReviewItem[] rooms)
        {
            string pdf = tmp["report.pdf"];
            new PdfReport(new UIDocument(new Document("P"))).Generate(rooms.ToList(), "Proj", "Info", "Author", "Reviewer", "EN", pdf, "P-1");
            var reader = new PdfReader(pdf);
            // Each page is read together with its own Resources dictionary, so Do operators can
            // find the XObjects they name.
            var pages = Enumerable.Range(1, reader.NumberOfPages)
                .Select(i => Text(reader.GetPageN(i).GetAsDict(PdfName.Resources), reader.GetPageContent(i))).ToList();
            reader.Close();
            return pages;
        }

        // The LGPL iText port has no text extractor: the strings shown by the page and its form
        // XObjects in drawing order, a line per text object, "<img>" for each image.
        private static string Text(PdfDictionary resources, byte[] content)
        {
            var text = new StringBuilder();
            // Parse fills ops with a statement's operands followed by its operator and returns an
            // empty list at the end of the stream, which ends the loop.
            var parser = new PdfContentParser(new PrTokeniser(content));
            var ops = new List<PdfObject>();
            PdfDictionary xobjects = resources?.GetAsDict(PdfName.Xobject);
            while (parser.Parse(ops).Count > 0)
            {
                string op = ops[ops.Count - 1].ToString();
                // A TJ array mixes strings with kerning numbers, and the numbers add nothing; a Tj
                // operand is wrapped in a one-item list so both share the loop. Code page 28591 is
                // ISO-8859-1, which maps every byte to the character with the same code.
                if (op == "Tj" || op == "TJ")
                    foreach (PdfObject o in ops[0] is PdfArray a ? a.ArrayList : new List<PdfObject> { ops[0] })
                        text.Append(o is PdfString s ? Encoding.GetEncoding(28591).GetString(s.GetBytes()) : "");
                else if (op == "ET")
                    text.Append('\n');
                else if (op == "Do" && PdfReader.GetPdfObject(xobjects.Get((PdfName)ops[0])) is PrStream x)
                    text.Append(PdfName.Form.Equals(x.GetAsName(PdfName.Subtype)) ? Text(x.GetAsDict(PdfName.Resources), PdfReader.GetStreamBytes(x)) : "<img>");
            }
            return text.ToString();
        }

        /// <summary>
        /// Gives the 1-based number of the first page whose flattened text contains marker, or 0
        /// when none does, because FindIndex then returns -1.
        /// </summary>
        private int Page(string marker) => flat.FindIndex(p => p.Contains(marker)) + 1;

        /// <summary>
        /// Reads page 2, the contents. The title must match a whole line exactly, and the next line
        /// must hold only the page number for int.Parse.
        /// </summary>
        private int ContentsEntry(string title)
        {
            string[] lines = pages[1].Split('\n');
            return int.Parse(lines[Array.IndexOf(lines, title) + 1]);
        }

        [Fact]
        public void WritesOnePageSetPerRoomFoundThroughTheContents()
        {
            // Cover, contents, summary; per room a start page, two per height, two image pages,
            // checks and energy; then energy and warnings.
            Assert.Equal(3 + (5 + 4) + (5 + 2) + (5 + 2) + 5 + 2, pages.Count);

            // Each room's start page is found by a marker built around the room name, and the
            // contents must list the same numbers in the same room order.
            var starts = new[] { "Office", "Store", "Hall", "Attic" }.Select(n => Page("ji" + n + "Gv")).ToList();
            Assert.Equal(starts, new[] { "CGOffice", "CGStore", "CGHall", "CGAttic" }.Select(ContentsEntry));
            // The two sections after the rooms must also be listed at the pages where their
            // markers first appear.
            Assert.Equal(Page("GvKqGv"), ContentsEntry("Jw"));
            Assert.Equal(Page("GvKvGv"), ContentsEntry("Jx"));
            // The first later section's page is added as an end sentinel, so the last room's page
            // set can be measured like the others.
            starts.Add(Page("GvKqGv"));

            // Heights per room in fixture order: Office 2, Store 1, Hall 1, Attic 0.
            int[] heights = { 2, 1, 1, 0 };
            for (int r = 0; r < 4; r++)
            {
                // Takes the pages from a room's start up to the next start; the start numbers are
                // 1-based, hence the minus one.
                var set = flat.Skip(starts[r] - 1).Take(starts[r + 1] - starts[r]).ToList();
                Assert.Equal(5 + 2 * heights[r], set.Count);
                // Each height adds one page for each of the two image markers, each with an image,
                // so Attic has neither.
                Assert.Equal(heights[r], set.Count(p => p.Contains("GvjjGv") && p.Contains("<img>")));
                Assert.Equal(heights[r], set.Count(p => p.Contains("GvjmGv") && p.Contains("<img>")));
            }
            // The first index is Office's own start page, which must name its Panel fitting and
            // manufacturer; the next two checks read later pages that show the Office name and its
            // criterion values.
            Assert.Contains("jiOfficeGvPaneldvAcmeJRGvaYPanel", flat[starts[0] - 1]);
            Assert.Contains("OfficejKjJjk1jL", flat[starts[0]]);
            Assert.Contains("OfficejK0.8Fdjk1jL", flat[starts[0] + 2]);
        }

        [Fact]
        public void RoomWithoutCriteriaIsCheckedOnItsRoomValues()
        {
            // The Office and Attic pages are found by markers wrapping the room name.
            string office = flat[Page("GvjPOfficeGv") - 1], attic = flat[Page("GvjPAtticGv") - 1];

            Assert.Contains("jTjJ", office);
            Assert.Contains("jT0.8Fd", office);
            Assert.Contains("cS0.8FdgSOq", office);
            // Attic has no criteria, so the markers that carry per-criterion values on Office's
            // page are absent, and its page shows zeros taken from the room values instead.
            Assert.DoesNotContain("jT", attic);
            Assert.DoesNotContain("cS", attic);
            Assert.Contains("jDbx0bY", attic);
            Assert.Contains("jw0jX0", attic);
        }

        [Fact]
        public void ListsFailedAndLowUniformityRooms()
        {
            // Page 3 holds the summary and the last page holds the warnings, as counted in the
            // first test.
            string summary = flat[2], warnings = flat[pages.Count - 1];

            // This cover carries a different marker from the cover of the all-passing report in
            // the last test.
            Assert.Contains("GvJQJR", flat[0]);
            Assert.Contains("Jz2bp4", summary);
            Assert.Contains("jE", summary);
            // Only Store and Attic are listed as failing: Store with 300 lx against 500 and glare
            // 22 against 19, Attic with 0 lx. Hall passes on illuminance despite its low
            // uniformity.
            Assert.Contains("jHStorebuje300jF500jfjhjG22jg19BG", summary);
            Assert.Contains("jHAtticbuje0jF500jf", summary);
            Assert.DoesNotContain("jHOffice", summary);
            Assert.DoesNotContain("jHHall", summary);

            // Store: 40 % short, ceil(200 lx x 20 m2 / 2000 lm) = 2 more fittings, uniformity 25 points short, glare.
            Assert.Contains("KX1kbStorekCje300jF500Kx40KY2KykcKZ0.25Kz0.5kA25kakcjG22jg19kBJR", warnings);
            // Attic works out as (500 - 0) / 500 = 100 % short and 0.5 - 0 = 50 points of
            // uniformity short, with 0 extra fittings expected.
            Assert.Contains("2kbAttickCje0jF500Kx100KY0KykcKZ0Kz0.5kA50kaJR", warnings);
            // Hall appears only in a separate list of one low-uniformity room, 0.3 against 0.4.
            Assert.Contains("kDJRkd1kbHallkEke250kFkf0.3kG0.4kgkH", warnings);
            Assert.DoesNotContain("Office", warnings);
            // This marker is absent here but does appear on the last page of the all-passing
            // report below.
            Assert.DoesNotContain("KW", warnings);
        }

        [Fact]
        public void ReportOfPassingRoomsHasNoFailureSections()
        {
            using (var tmp = new TempDir())
            {
                // A single room at 600 lx against 500 with uniformity 0.7 against 0.6, so nothing
                // fails.
                var report = Generate(tmp, Item(tmp, "Office", "101", 500, 0.6, 600, 0.7, 4, 0.8)).Select(Flat).ToList();

                Assert.Contains("GvJqJR", report[0]);
                Assert.DoesNotContain("jE", report[2]);
                // The last page has neither the failed list nor the low-uniformity list, only the
                // marker that the mixed report never shows.
                Assert.Contains("GvKvGvKW", report.Last());
                Assert.DoesNotContain("Kw", report.Last());
                Assert.DoesNotContain("kD", report.Last());
            }
        }
    }
}
