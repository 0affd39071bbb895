/*
 * Checks that RoomColorizer paints per-room lighting results onto a view as spatial-field
 * analysis. The constructor builds a test model of two square rooms 20 ft apart, each lit by one
 * fixture with an IES profile. RoomLightingCalculator then produces review items: room A at 0.0,
 * 0.8 and 4.0 m with 300 lx required, and room B at 0.8 m with 500 lx required. The tests cover
 * floor and wall primitives, their values and positions, the display style, filtering by crop and
 * section boxes, rollback when nothing is coloured, template refusal and clearing. The temporary
 * IES folder is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Antennas;
using App.Folders;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    public class RoomColorizerTests : IDisposable
    {
        private readonly Document doc = new Document("P");
        private readonly Level level = new Level("L1", 0.0);
        private readonly Room roomA, roomB;
        private readonly List<(Room, ReviewItem)> items;
        private readonly string folder = TestModel.NewFolder();

        public RoomColorizerTests()
        {
            roomA = TestModel.AddRoom(doc, level, "A", 0);
            roomB = TestModel.AddRoom(doc, level, "B", 20);
            // The profile uses angles 0, 30, 60 and 90 degrees with candela values 6000, 4800,
            // 2000 and 0.
            string ies = TestModel.WriteIes(folder, "a.ies", "0 30 60 90", "6000 4800 2000 0");
            FamilySymbol type = TestModel.AddType(doc, "RlpPanel", "Panel", new Parameter("IES File", ies));
            TestModel.AddFixture(doc, type, TestModel.Side / 2, TestModel.Side / 2, roomA);
            TestModel.AddFixture(doc, type, 20 + TestModel.Side / 2, TestModel.Side / 2, roomB);
            doc.AddElement(new TextNoteType("Standard"));
            var calculator = new RoomLightingCalculator(doc);
            items = new List<(Room, ReviewItem)> { (roomA, Review(calculator, roomA, 300, 0.0, 0.8, 4.0)), (roomB, Review(calculator, roomB, 500, 0.8)) };
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Adds one Criterion per height, holding that height's average illuminance and grid
        /// points. Samples is set once, from the first summary that supplies them, because later
        /// passes find it already filled.
        /// </summary>
        private static ReviewItem Review(RoomLightingCalculator calculator, Room room, double required, params double[] heights)
        {
            var item = new ReviewItem();
            item.RequiredIlluminance(required);
            item.Criteria(new List<Criterion>());
            foreach (double height in heights)
            {
                LightingSummary summary = calculator.CalculateRoomWithParameters(room, new LightingCalculator(), height);
                var criterion = new Criterion();
                criterion.Height(height);
                criterion.Illuminance(summary.AverageIlluminance());
                criterion.MeasurePoints(summary.MeasurePoints());
                item.Criteria().Add(criterion);
                if (item.Samples() == null) item.Samples(summary.Samples());
            }
            return item;
        }

        /// <summary>
        /// A crop box is only applied when given, and it is switched on together with
        /// CropBoxActive.
        /// </summary>
        private ViewPlan AddPlan(Level planLevel, BoundingBoxXYZ crop = null, bool template = false)
        {
            var plan = new ViewPlan(planLevel, "Plan " + planLevel.Name) { IsTemplate = template };
            if (crop != null)
            {
                plan.CropBox = crop;
                plan.CropBoxActive = true;
            }
            doc.AddElement(plan);
            return plan;
        }

        [Fact]
        public void ColorsEachVisibleRoomWithItsHighestGridAndWallValues()
        {
            ViewPlan plan = AddPlan(level);

            // The return value is the number of rooms coloured.
            Assert.Equal(2, RoomColorizer.ColorRooms(doc, plan, items, new AnalysisSettings()));

            SpatialFieldManager manager = SpatialFieldManager.GetSpatialFieldManager(plan);
            // Ten primitives means each of the two rooms gets one floor surface and four walls.
            Assert.Equal(10, manager.Primitives.Count);
            foreach ((Room room, ReviewItem item) in items)
            {
                XYZ min = room.get_BoundingBox(null).Min;
                // A room's primitives are picked out by a face origin at the room's min X or at
                // min X + Side.
                List<SpatialFieldPrimitive> own = manager.Primitives.Where(p => ((PlanarFace)p.Face).Origin.X == min.X || ((PlanarFace)p.Face).Origin.X == min.X + TestModel.Side).ToList();
                // The floor surface is the face whose normal points down.
                SpatialFieldPrimitive floor = own.Single(p => ((PlanarFace)p.Face).FaceNormal.Z < -0.9);
                // The expected floor surface is the 0.8 m criterion, which is the highest one in
                // both rooms that yields grid points.
                List<PointPair> points = item.Criteria().Single(c => c.Height() == 0.8).MeasurePoints();
                // The surface sits at 0.8 m converted to feet (3.28084 ft per metre).
                Assert.Equal(0.8 * 3.28084, floor.Transform.Origin.Z, 9);
                Assert.Equal(points.Select(p => p.Lux()), floor.Values.Values.Select(v => v.Values.Single()));
                // UV coordinates are (Y offset, X offset) from the room's minimum corner, rounded
                // to 9 digits to absorb floating-point noise.
                Assert.Equal(points.Select(p => (Math.Round(p.Y() - min.Y, 9), Math.Round(p.X() - min.X, 9))),
                    ((FieldDomainPointsByUV)floor.Points).Points.Select(uv => (Math.Round(uv.U, 9), Math.Round(uv.V, 9))));
                Assert.Equal(4, own.Count(p => Math.Abs(((PlanarFace)p.Face).FaceNormal.Z) < 0.1));
                // Every value on a non-floor face must come from the item's wall samples.
                Assert.All(own.Where(p => p != floor).SelectMany(p => p.Values.Values), v => Assert.Contains(v.Values.Single(), item.Samples().Select(s => s.Value)));
            }
            var style = (AnalysisDisplayStyle)doc.GetElement(plan.AnalysisDisplayStyleId);
            Assert.Equal(new[] { 250.0, 400.0, 500.0, 650.0 }, style.GetColorSettings().GetIntermediateColors().Select(c => c.Value));
            Assert.True(style.GetLegendSettings().ShowLegend);

            // A second run with values hidden and dB mode replaces the earlier results instead of
            // adding to them. It leaves 2 primitives, a single registered result and no legend.
            Assert.Equal(2, RoomColorizer.ColorRooms(doc, plan, items, new AnalysisSettings { ShowValues = false, Mode = ColorMode.dB }));
            Assert.Equal(2, manager.Primitives.Count);
            Assert.Single(manager.GetRegisteredResults());
            Assert.False(((AnalysisDisplayStyle)doc.GetElement(plan.AnalysisDisplayStyleId)).GetLegendSettings().ShowLegend);
        }

        [Fact]
        public void ColorsOnlyRoomsInsideTheViewAndRollsBackWhenNoneIs()
        {
            // The crop box spans x -1..12 and so holds room A only. The section box below spans x
            // 18..32 and holds room B only.
            ViewPlan cropped = AddPlan(level, new BoundingBoxXYZ { Min = new XYZ(-1, -1, 0), Max = new XYZ(12, 12, 10) });
            var boxed = new View3D("3D") { IsSectionBoxActive = true };
            boxed.SetSectionBox(new BoundingBoxXYZ { Min = new XYZ(18, -1, -1), Max = new XYZ(32, 12, 11) });
            doc.AddElement(boxed);
            // The plan on L2, 12 ft up, sees neither room.
            ViewPlan upstairs = AddPlan(new Level("L2", 12.0));
            // This element count is taken before colouring and proves a run that colours nothing
            // leaves no elements behind.
            int elements = new FilteredElementCollector(doc).OfClass(typeof(Element)).Count();

            // With no room in view, no field manager or display style remains, the element count
            // is unchanged and the document is not left modifiable.
            Assert.Equal(0, RoomColorizer.ColorRooms(doc, upstairs, items, new AnalysisSettings()));
            Assert.Null(SpatialFieldManager.GetSpatialFieldManager(upstairs));
            Assert.Equal(ElementId.InvalidElementId, upstairs.AnalysisDisplayStyleId);
            Assert.Equal(elements, new FilteredElementCollector(doc).OfClass(typeof(Element)).Count());
            Assert.False(doc.IsModifiable);

            Assert.Equal(1, RoomColorizer.ColorRooms(doc, cropped, items, new AnalysisSettings()));
            Assert.All(SpatialFieldManager.GetSpatialFieldManager(cropped).Primitives, p => Assert.True(((PlanarFace)p.Face).Origin.X < 12));
            Assert.Equal(1, RoomColorizer.ColorRooms(doc, boxed, items, new AnalysisSettings()));
            Assert.All(SpatialFieldManager.GetSpatialFieldManager(boxed).Primitives, p => Assert.True(((PlanarFace)p.Face).Origin.X >= 20));
        }

        [Fact]
        public void RefusesTemplatesAndClearsOnlyAnExistingManager()
        {
            ViewPlan template = AddPlan(level, template: true);
            ViewPlan plan = AddPlan(level);

            Assert.False(RoomColorizer.IsAnalyzable(null));
            Assert.False(RoomColorizer.IsAnalyzable(template));
            // A template view is refused with InvalidOperationException, and the document must not
            // be left modifiable.
            Assert.Throws<InvalidOperationException>(() => RoomColorizer.ColorRooms(doc, template, items, new AnalysisSettings()));
            Assert.False(doc.IsModifiable);
            // ClearAnalysis reports false when the view has no field manager yet. After colouring
            // it reports true and empties the primitives while the manager remains.
            Assert.False(RoomColorizer.ClearAnalysis(doc, plan));

            RoomColorizer.ColorRooms(doc, plan, items, new AnalysisSettings());
            Assert.True(RoomColorizer.ClearAnalysis(doc, plan));
            Assert.Empty(SpatialFieldManager.GetSpatialFieldManager(plan).Primitives);
        }
    }
}
