/*
 * Checks the PNG renderers by reading the saved images back: their size, the colour at chosen
 * layout coordinates and how many pixels carry a given colour. TempDir gives each test its own
 * folder and deletes it on Dispose. Img holds the shared helpers: loading without holding the file
 * open, colour checks with a tolerance of 3 per channel, a row-ordered grid of measure points and
 * a room with an optional fixture. Room diagrams are saved at three times their layout size and
 * heatmaps at twice the requested size, so layout coordinates are scaled before a pixel is read.
 * Both room renderers must return null and leave no file when given no points or an unwritable
 * path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Antennas;
using App.Folders;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Xunit;
using Color = System.Drawing.Color;

namespace RevitLightingPlugin.Tests
{
    internal sealed class TempDir : IDisposable
    {
        /// <summary>
        /// The GUID keeps the folders of tests run in parallel apart.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rlp-out-" + Guid.NewGuid().ToString("N"));

        public TempDir() { Directory.CreateDirectory(Path); }

        /// <summary>
        /// Only joins the paths, so a name such as "sub/d.png" relies on the renderer to create the
        /// subfolder.
        /// </summary>
        public string this[string name] => System.IO.Path.Combine(Path, name);

        /// <summary>
        /// Deletes recursively, so everything a test wrote goes with the folder; a file still held
        /// open by a Bitmap would make this throw.
        /// </summary>
        public void Dispose() { Directory.Delete(Path, true); }
    }

    internal static class Img
    {
        /// <summary>
        /// Reading the bytes first means the Bitmap holds a memory stream rather than the file,
        /// which leaves the file free to delete.
        /// </summary>
        public static Bitmap Load(string path) => new Bitmap(new MemoryStream(File.ReadAllBytes(path)));

        /// <summary>
        /// x and y are layout coordinates and scale turns them into pixels; each channel may differ
        /// from the expected value by up to 3.
        /// </summary>
        public static void AssertColor(Bitmap bmp, double x, double y, int r, int g, int b, int scale = 1)
        {
            Color c = bmp.GetPixel((int)(x * scale), (int)(y * scale));
            Assert.True(Math.Abs(c.R - r) <= 3 && Math.Abs(c.G - g) <= 3 && Math.Abs(c.B - b) <= 3, $"({x},{y}) is {c}, expected ({r},{g},{b})");
        }

        public static int Count(Bitmap bmp, int r, int g, int b)
        {
            // Locking as 32bpp ARGB converts whatever format was stored; the stride is then width
            // x 4, so one copy covers every row.
            BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var px = new int[bmp.Width * bmp.Height];
            Marshal.Copy(data.Scan0, px, 0, px.Length);
            bmp.UnlockBits(data);
            // Each pixel reads as one int with red in bits 16-23, green in 8-15 and blue in 0-7 on
            // a little-endian machine.
            return px.Count(p => Math.Abs(((p >> 16) & 255) - r) <= 3 && Math.Abs(((p >> 8) & 255) - g) <= 3 && Math.Abs((p & 255) - b) <= 3);
        }

        /// <summary>
        /// Points are added row by row, every x for the first y and then the next, so the first
        /// point is always (xs[0], ys[0]); the heatmap test relies on this.
        /// </summary>
        public static List<PointPair> Grid(double[] xs, double[] ys, Func<double, double, double> lux)
        {
            var points = new List<PointPair>();
            foreach (double y in ys)
                foreach (double x in xs)
                {
                    var p = new PointPair();
                    p.X(x);
                    p.Y(y);
                    p.Lux(lux(x, y));
                    points.Add(p);
                }
            return points;
        }

        /// <summary>
        /// The bounding box spans width by depth at a height of 10; the optional fixture sits at
        /// the centre, 9 up, and is tied to the room through its Room property.
        /// </summary>
        public static Room Room(double width, double depth, bool withFixture = false)
        {
            var doc = new Document("P");
            var room = new Room(new Level("L1", 0.0), "Office", "101", new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(width, depth, 10) });
            doc.AddElement(room);
            if (withFixture)
            {
                var symbol = new FamilySymbol(new Family("F", BuiltInCategory.OST_LightingFixtures), "T");
                doc.AddElement(new FamilyInstance(symbol, new XYZ(width / 2, depth / 2, 9)) { Room = room });
            }
            return room;
        }
    }

    public class RoomDiagramRendererTests
    {
        [Fact]
        public void RendersRoomAtTripleLayoutSizeWithCellsAndFixtureMarker()
        {
            using (var tmp = new TempDir())
            {
                Room room = Img.Room(30, 20, withFixture: true);
                var points = Img.Grid(new[] { 5.0, 15, 25 }, new[] { 5.0, 15 }, (x, y) => 500);
                string path = tmp["sub/d.png"];

                // Returns the path it was given after creating the subfolder.
                Assert.Equal(path, RoomDiagramRenderer.RenderRoomDiagram(room, points, 500, path, 1.0, 0.5));

                using (Bitmap bmp = Img.Load(path))
                {
                    // 30 x 20 ft: plot 800 x 533, layout 1200 x 733, three times that in pixels.
                    Assert.Equal(3600, bmp.Width);
                    Assert.Equal(2199, bmp.Height);
                    // Cell of (5,5): centre x 60 + 800 * 5/30, y 673 - 533 * 5/20; 500 lx at target is (150,255,0).
                    Img.AssertColor(bmp, 60 + 800 * 5 / 30.0 + 60, 673 - 533 * 0.25, 150, 255, 0, 3);
                    // Fixture at the room centre (460, 407): yellow marker blended over the cell.
                    Color marker = bmp.GetPixel(462 * 3, 409 * 3);
                    Assert.True(marker.R > 200 && marker.B < 60, marker.ToString());
                }
            }
        }

        [Fact]
        public void SizeFollowsExtentAndColoursFollowRatioToTarget()
        {
            using (var tmp = new TempDir())
            {
                var one = Img.Grid(new[] { 5.0 }, new[] { 5.0 }, (x, y) => 300);
                // Renders a single 300 lx point into the given room and checks the saved size in
                // pixels.
                void AssertSize(Room room, List<PointPair> pts, int w, int h)
                {
                    string p = RoomDiagramRenderer.RenderRoomDiagram(room, pts, 500, tmp[Guid.NewGuid() + ".png"]);
                    using (Bitmap bmp = Img.Load(p))
                    {
                        Assert.Equal(w, bmp.Width);
                        Assert.Equal(h, bmp.Height);
                    }
                }

                // Tall 12 x 30 ft: height-bound plot 480 x 1200.
                AssertSize(Img.Room(12, 30), one, (480 + 400) * 3, (1200 + 200) * 3);
                // Flat 50 x 5 ft: 800 x 80 raised to the 300 minimum.
                AssertSize(Img.Room(50, 5), one, 3600, (300 + 200) * 3);

                // No room: points 1..7 x 1..3 every 2 ft padded by half a cell give 8 x 4 ft, plot 800 x 400.
                double[] lux = { 0, 250, 500, 1000 };
                // (int)x / 2 maps x = 1, 3, 5, 7 to 0, 1, 2, 3, so the columns read 0, 250, 500
                // and 1000 lx, ratios 0, 0.5, 1 and 2 of the 500 target.
                var points = Img.Grid(new[] { 1.0, 3, 5, 7 }, new[] { 1.0, 3 }, (x, y) => lux[(int)x / 2]);
                string path = RoomDiagramRenderer.RenderRoomDiagram(null, points, 500, tmp["n.png"], 2.0);
                using (Bitmap bmp = Img.Load(path))
                {
                    Assert.Equal(3600, bmp.Width);
                    Assert.Equal(1800, bmp.Height);
                    // Cells of row y = 1 are centred at x 160, 360, 560, 760 and y 440, 200 units wide.
                    Img.AssertColor(bmp, 210, 440, 139, 0, 0, 3);
                    Img.AssertColor(bmp, 410, 440, 255, 69, 0, 3);
                    Img.AssertColor(bmp, 610, 440, 150, 255, 0, 3);
                    Img.AssertColor(bmp, 810, 440, 20, 150, 60, 3);
                }
            }
        }

        [Fact]
        public void ReturnsNullWithoutPointsOrWhenSavingFails()
        {
            using (var tmp = new TempDir())
            {
                Room room = Img.Room(30, 20);
                Assert.Null(RoomDiagramRenderer.RenderRoomDiagram(room, new List<PointPair>(), 500, tmp["a.png"]));
                Assert.Null(RoomDiagramRenderer.RenderRoomDiagram(room, null, 500, tmp["b.png"]));
                // An ordinary file named "file" makes "file/c.png" unwritable, because no folder
                // can be created under a file.
                File.WriteAllText(tmp["file"], "");
                var points = Img.Grid(new[] { 5.0 }, new[] { 5.0 }, (x, y) => 500);
                Assert.Null(RoomDiagramRenderer.RenderRoomDiagram(room, points, 500, tmp["file/c.png"]));
                // None of the three calls may leave even a partial image behind.
                Assert.Empty(Directory.GetFiles(tmp.Path, "*.png", SearchOption.AllDirectories));
            }
        }
    }

    public class HeatmapRendererTests
    {
        [Fact]
        public void RendersSurfaceAtDoubleSizeColouredByDesignRatio()
        {
            using (var tmp = new TempDir())
            {
                var points = Img.Grid(new[] { 1.0, 4, 7, 10 }, new[] { 1.0, 4, 7 }, (x, y) => 500);
                string path = tmp["h/heat.png"];

                // Requested at 1200 x 1600 and saved at twice that size.
                Assert.Equal(path, HeatmapRenderer.RenderHeatmap(points, "Office", 500, path, 1200, 1600));

                using (Bitmap bmp = Img.Load(path))
                {
                    Assert.Equal(2400, bmp.Width);
                    Assert.Equal(3200, bmp.Height);
                    // Every quad is at the design value, (150,255,0); the legend holds only one such row.
                    Assert.True(Img.Count(bmp, 150, 255, 0) > 20000);
                }

                // 2 x 2 quads; the nearest corner rises to 1000 lx, so its quad, at (255,69,0), reaches up over
                // the far quad on screen. Drawn after it, that quad shows as much as when the far quad is left out.
                var rising = Img.Grid(new[] { 0.0, 1, 2 }, new[] { 0.0, 1, 2 }, (x, y) => x == 2 && y == 2 ? 1000 : 0);
                int Near(List<PointPair> pts)
                {
                    using (Bitmap bmp = Img.Load(HeatmapRenderer.RenderHeatmap(pts, "Office", 500, tmp[Guid.NewGuid() + ".png"], 700, 800)))
                        return Img.Count(bmp, 255, 69, 0);
                }
                // Grid puts (0,0) first, so Skip(1) drops that corner and with it the far quad;
                // the count of near-quad pixels must stay the same.
                Assert.Equal(Near(rising.Skip(1).ToList()), Near(rising));
            }
        }

        [Fact]
        public void ReturnsNullWithoutPointsOrWhenSavingFails()
        {
            using (var tmp = new TempDir())
            {
                Assert.Null(HeatmapRenderer.RenderHeatmap(new List<PointPair>(), "R", 500, tmp["a.png"]));
                Assert.Null(HeatmapRenderer.RenderHeatmap(null, "R", 500, tmp["b.png"]));
                File.WriteAllText(tmp["file"], "");
                var points = Img.Grid(new[] { 1.0, 2 }, new[] { 1.0, 2 }, (x, y) => 400);
                // As with the room diagram, a path under an ordinary file cannot be saved and
                // yields null.
                Assert.Null(HeatmapRenderer.RenderHeatmap(points, "R", 500, tmp["file/c.png"], 300, 400));
                Assert.Empty(Directory.GetFiles(tmp.Path, "*.png", SearchOption.AllDirectories));
            }
        }
    }

    public class ChartRenderer2Tests
    {
        /// <summary>
        /// Writes a minimal file with two keyword lines, TILT NONE and a blank line ahead of the
        /// given numbers, then loads it through AntennaPattern.
        /// </summary>
        private static AntennaPattern.PatternRecord LoadIes(TempDir tmp, string numbers)
        {
            string path = tmp[Guid.NewGuid() + ".ies"];
            File.WriteAllText(path, "[MANUFAC] Acme\n[LUMINAIRE] Panel\n[TILT] NONE\n\n" + numbers + "\n");
            return AntennaPattern.Load(path);
        }

        [Fact]
        public void SavesIntensityCurvesAndTableOfALoadedProfile()
        {
            using (var tmp = new TempDir())
            {
                // Two vertical angles (0, 90), two planes: rows 1000 1000 and 500 500.
                var profile = LoadIes(tmp, "1 1000 1 2 2 1 1 0.6 0.6 0\n1 1 40\n0 90\n0 90\n1000 1000\n500 500");
                string radar = tmp["c/radar.png"], table = tmp["c/table.png"];

                // Both calls return the path they saved to, creating the c subfolder first.
                Assert.Equal(radar, ChartRenderer2.SaveRadarChart(profile, radar));
                Assert.Equal(table, ChartRenderer2.SaveDataTable(profile, table));
                // A bare file name is saved in the current folder.
                string bare = Guid.NewGuid() + ".png";
                try
                {
                    // A relative name is resolved against the working directory, so the file is
                    // removed in finally even when an assertion fails.
                    Assert.Equal(bare, ChartRenderer2.SaveRadarChart(profile, bare));
                    Assert.True(File.Exists(bare));
                }
                finally
                {
                    File.Delete(bare);
                }

                using (Bitmap bmp = Img.Load(radar))
                {
                    Assert.Equal(new Size(600, 600), bmp.Size);
                    // Radius 260 about (300,300); gamma 0 points up, 90 right. First plane joins
                    // (300,40)-(560,300) in blue, the middle plane (300,170)-(430,300) in red.
                    Img.AssertColor(bmp, 430, 170, 41, 128, 185);
                    Img.AssertColor(bmp, 365, 235, 231, 76, 60);
                }
                using (Bitmap bmp = Img.Load(table))
                {
                    Assert.Equal(new Size(800, 600), bmp.Size);
                    // More than 100 black pixels show that table text was drawn.
                    Assert.True(Img.Count(bmp, 0, 0, 0) > 100);
                }
            }
        }

        [Fact]
        public void EmptyProfileGivesNoCurveImageButAHeaderTable()
        {
            using (var tmp = new TempDir())
            {
                // Only the first two numbers are given, so no angles or candela values are read.
                var empty = LoadIes(tmp, "1 1000");
                Assert.Empty(empty.CandelaTable);

                // No curve image and no file for an empty or a null profile; the table is still
                // saved for an empty profile but not for null.
                Assert.Null(ChartRenderer2.SaveRadarChart(empty, tmp["radar.png"]));
                Assert.Null(ChartRenderer2.SaveRadarChart(null, tmp["radar.png"]));
                Assert.False(File.Exists(tmp["radar.png"]));
                Assert.Null(ChartRenderer2.SaveDataTable(null, tmp["table.png"]));
                Assert.Equal(tmp["table.png"], ChartRenderer2.SaveDataTable(empty, tmp["table.png"]));
            }
        }
    }

    public class ChartRendererTests
    {
        [Fact]
        public void ComparisonChartBarsScaleToTheLargerValue()
        {
            // Returns PNG bytes rather than a path, so the image is decoded straight from memory.
            using (var bmp = new Bitmap(new MemoryStream(ChartRenderer.RenderComparisonChart(400, 500, 700, 500))))
            {
                Assert.Equal(new Size(700, 500), bmp.Size);
                // Plot 360 high, scale 360 / (500 * 1.2) = 0.6: bars 240 and 300 up from y 420, at x 180 and 400.
                Img.AssertColor(bmp, 240, 420 - 120, 40, 167, 69);
                Img.AssertColor(bmp, 185, 420 - 250, 255, 255, 255);
                Img.AssertColor(bmp, 460, 420 - 280, 220, 53, 69);
                Img.AssertColor(bmp, 405, 420 - 310, 255, 255, 255);
            }
        }

        [Fact]
        public void StatusIconIsGreenOrRedAtTheAskedSize()
        {
            // With no size given, the icon comes out at 200 pixels.
            using (var ok = new Bitmap(new MemoryStream(ChartRenderer.RenderStatusIcon(true, 120))))
            using (var bad = new Bitmap(new MemoryStream(ChartRenderer.RenderStatusIcon(false))))
            {
                Assert.Equal(new Size(120, 120), ok.Size);
                Assert.Equal(new Size(200, 200), bad.Size);
                // A point below each icon's centre carries its fill, green for true and red for
                // false, while the failed icon's corner stays white.
                Img.AssertColor(ok, 60, 95, 40, 167, 69);
                Img.AssertColor(bad, 100, 170, 220, 53, 69);
                Img.AssertColor(bad, 5, 5, 255, 255, 255);
            }
        }
    }
}
