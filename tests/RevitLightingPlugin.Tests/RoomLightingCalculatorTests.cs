/*
 * Checks RoomLightingCalculator against an independent point-source model written in this file.
 * Room A has one fixture with an IES profile, room B has two estimated downlights, and room C has
 * none; one more downlight is placed at (70, 70). Expected lux comes from Direct, which sums
 * I(θ)·cosθ/d² over the sources using Ies, Downlight or a truncated table. AssertGrid fixes the
 * grid layout, and AssertStatistics recomputes average, extremes and both uniformity ratios.
 * Further tests cover radiosity, its fallback factor, wall margins, empty or unlit grids, the
 * default CalculateRoom and fixture naming.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Antennas;
using App.Folders;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    public class RoomLightingCalculatorTests : IDisposable
    {
        /// <summary>
        /// Step is the grid spacing in feet. With the default margin the grid is 3 × 3, and its
        /// first point lies at Step / 2.
        /// </summary>
        private const double Step = TestModel.Side / 3;
        private static readonly double[] IesAngles = { 0, 30, 60, 90 };
        private static readonly double[] IesCandela = { 6000, 4800, 2000, 0 };

        private readonly Document doc = new Document("P");
        private readonly Level level = new Level("L1", 0.0);
        private readonly Room roomA, roomB, roomC;
        private readonly string folder = TestModel.NewFolder();

        public RoomLightingCalculatorTests()
        {
            roomA = TestModel.AddRoom(doc, level, "A", 0);
            roomB = TestModel.AddRoom(doc, level, "B", 20);
            roomC = TestModel.AddRoom(doc, level, "C", 40);
            string ies = TestModel.WriteIes(folder, "a.ies", "0 30 60 90", "6000 4800 2000 0");
            FamilySymbol withIes = TestModel.AddType(doc, "RlpPanel", "Panel", new Parameter("IES File", ies));
            FamilySymbol estimated = TestModel.AddType(doc, "RlpDown", "Downlight 800", new Parameter("LUMENS", 0.8), new Parameter("POWER", "25 W"));
            TestModel.AddFixture(doc, withIes, Centre(roomA), TestModel.Side / 2, roomA);
            TestModel.AddFixture(doc, estimated, Centre(roomB) - Step, TestModel.Side / 2, roomB);
            // This fixture gets no room argument, yet the assertions still expect two fixtures in
            // room B.
            TestModel.AddFixture(doc, estimated, Centre(roomB) + Step, TestModel.Side / 2);
            TestModel.AddFixture(doc, estimated, 70, 70);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void GridIlluminanceOfTwoRoomsFollowsProfileOrEstimate()
        {
            var settings = new LightingCalculator { UseRadiosity = false, MaintenanceFactor = 0.8 };
            var calculator = new RoomLightingCalculator(doc);
            LightingSummary a = calculator.CalculateRoomWithParameters(roomA, settings, 0.8);
            LightingSummary b = calculator.CalculateRoomWithParameters(roomB, settings, 0.8);

            AssertGrid(a, roomA, 0.8, 3);
            AssertGrid(b, roomB, 0.8, 3);
            // Room A's expected lux uses the IES table; room B's sums both downlights.
            double[] luxA = a.MeasurePoints().Select(p => Direct(p, 0.8, (Centre(roomA), TestModel.Side / 2, Ies))).ToArray();
            double[] luxB = b.MeasurePoints().Select(p => Direct(p, 0.8, (Centre(roomB) - Step, TestModel.Side / 2, Downlight), (Centre(roomB) + Step, TestModel.Side / 2, Downlight))).ToArray();
            AssertStatistics(a, luxA);
            AssertStatistics(b, luxB);

            // The room area in m² is Side² ft² × 0.092903.
            Assert.Equal(TestModel.Side * TestModel.Side * 0.092903, a.RoomArea(), 9);
            // Room A has one 40 W fixture. Room B has two 25 W fixtures, so 50 W, with POWER given
            // as the text "25 W".
            Assert.Equal((1, 40.0, 2, 50.0), (a.LuminaireCount(), a.TotalPower(), b.LuminaireCount(), b.TotalPower()));
            var profiled = a.Luminaires().Single();
            // The profiled fixture reports its maker, reference and 4000 lm flux from the IES
            // file.
            Assert.Equal(("Acme", "A-1", 4000, true), (profiled.Fabricant, profiled.Reference, profiled.FluxLumineux, profiled.HasIESFile));
            Assert.All(b.Luminaires(), l => Assert.Equal((800, 25, false), (l.FluxLumineux, l.Puissance, l.HasIESFile)));

            // The 500 lx threshold is met by room A and missed by room B, which the compliance
            // checks below depend on.
            Assert.True(luxA.Average() >= 500 && luxB.Average() < 500);
            Assert.Equal((true, "CONFORME"), (a.IsCompliant(), a.ComplianceStatus()));
            Assert.Equal((false, "NON CONFORME"), (b.IsCompliant(), b.ComplianceStatus()));
            // Mounting height is the fixture top converted from feet to metres.
            Assert.Equal(TestModel.FixtureTop * 0.3048, a.MountingHeight(), 9);
            // Without radiosity there is no UGR, only an explanatory note, and no wall samples.
            Assert.Null(a.GlareRating());
            Assert.Equal("UGR indisponible: radiosité désactivée", a.GlareNote());
            Assert.Empty(a.Samples());
        }

        [Fact]
        public void RadiosityAddsReflectedLightAndGivesGlareOnlyWithProfiles()
        {
            var calculator = new RoomLightingCalculator(doc);
            LightingSummary off = calculator.CalculateRoomWithParameters(roomA, new LightingCalculator { UseRadiosity = false }, 0.8);
            LightingSummary on = calculator.CalculateRoomWithParameters(roomA, new LightingCalculator(), 0.8);
            LightingSummary estimated = calculator.CalculateRoomWithParameters(roomB, new LightingCalculator(), 0.8);

            Assert.Equal(9, on.MeasurePoints().Count);
            // Radiosity must raise every grid point above its direct-only value.
            Assert.All(Enumerable.Range(0, 9), i => Assert.True(on.MeasurePoints()[i].Lux() > off.MeasurePoints()[i].Lux()));
            Assert.True(on.GlareRating() >= 0);
            Assert.Null(on.GlareNote());
            Assert.NotEmpty(on.Samples());
            // Samples lie on the room's edges (x or y at 0 or Side) and are positive.
            Assert.All(on.Samples(), s => Assert.True((s.PositionX == 0 || s.PositionX == TestModel.Side || s.PositionY == 0 || s.PositionY == TestModel.Side) && s.Value > 0));
            // Estimated fixtures still get radiosity samples but no UGR, and the note cites the
            // missing IES file.
            Assert.Null(estimated.GlareRating());
            Assert.Equal("UGR indisponible: fichier IES manquant", estimated.GlareNote());
            Assert.NotEmpty(estimated.Samples());

            // An estimated fixture whose light origin is 1 ft above the floor sends no negative light up
            // to the walls, ceiling and working plane above it.
            FamilySymbol linear = TestModel.AddType(doc, "RlpLinear", "Linear 20", new Parameter("LUMENS", 2.0));
            Room low = TestModel.AddRoom(doc, level, "D", 60);
            TestModel.AddFixture(doc, linear, Centre(low), TestModel.Side / 2, low).AddParameter(new Parameter("H_Fixture", 1.0));
            LightingSummary below = calculator.CalculateRoomWithParameters(low, new LightingCalculator(), 0.8);
            Assert.Equal(9, below.MeasurePoints().Count);
            // The failure text shows the offending lux value.
            Assert.All(below.MeasurePoints(), p => Assert.True(p.Lux() >= 0, p.Lux().ToString()));
        }

        [Fact]
        public void FailedRadiosityFallsBackToTheIndirectFactor()
        {
            // The angle row lists 0, 40 and 90, but only two candela values follow. That makes the
            // calculation fall back to a fixed indirect factor.
            string truncated = TestModel.WriteIes(folder, "t.ies", "0 40 90", "6000 4000");
            FamilySymbol type = TestModel.AddType(doc, "RlpCut", "Cut", new Parameter("IES File", truncated));
            Room room = TestModel.AddRoom(doc, level, "D", 60);
            TestModel.AddFixture(doc, type, Centre(room), TestModel.Side / 2, room);
            var settings = new LightingCalculator { CeilingReflectance = 0.8, WallReflectance = 0.4, FloorReflectance = 0.1 };

            LightingSummary s = new RoomLightingCalculator(doc).CalculateRoomWithParameters(room, settings, 0.8);

            double l = TestModel.Side * 0.3048, h = TestModel.RoomHeight * 0.3048;
            // This is the room index L·W / (h·(L + W)) for a square room of side l.
            double k = l * l / (2 * l * h);
            // This check keeps the room geometry within 0..0.6 before the expected factor below is
            // used.
            Assert.InRange(k, 0, 0.6);
            // The weighted reflectance is 0.8·0.3 + 0.4·0.5 + 0.1·0.2 = 0.46.
            double factor = (0.3 + k * 0.25) * (0.8 * 0.3 + 0.4 * 0.5 + 0.1 * 0.2) * 0.48;
            // The expected curve interpolates only over the 0–40 degree segment.
            Func<double, double> cut = t => Interpolate(new double[] { 0, 40 }, new double[] { 6000, 4000 }, t);
            Assert.Equal(9, s.MeasurePoints().Count);
            // Each point must equal direct light at maintenance 0.9 times (1 + factor).
            Assert.All(s.MeasurePoints(), p => Assert.Equal(Direct(p, 0.9, (Centre(room), TestModel.Side / 2, cut)) * (1 + factor), p.Lux(), 6));
            Assert.Empty(s.Samples());
            Assert.Equal("UGR indisponible: radiosité désactivée", s.GlareNote());
        }

        [Fact]
        public void WallMarginNarrowsTheGridDownToOneCentredPoint()
        {
            var calculator = new RoomLightingCalculator(doc);
            // A margin of 0.5 leaves a 2 × 2 grid starting at Step; a margin of 2 leaves a single
            // point at the room centre.
            LightingSummary half = calculator.CalculateRoomWithParameters(roomA, new LightingCalculator { UseRadiosity = false, WallMargin = 0.5 }, 0.8);
            LightingSummary wide = calculator.CalculateRoomWithParameters(roomA, new LightingCalculator { UseRadiosity = false, WallMargin = 2 }, 0.8);

            AssertGrid(half, roomA, 0.8, 2, Step);
            AssertGrid(wide, roomA, 0.8, 1, TestModel.Side / 2);
            // Both report 1.0, the value AssertStatistics also keeps when no point has four
            // neighbours within 1.5 m.
            Assert.Equal((1.0, 1.0), (half.LocalUniformity(), wide.LocalUniformity()));
        }

        [Fact]
        public void RoomsWithoutFixturesOrGridPointsGetNoGridStatistics()
        {
            var calculator = new RoomLightingCalculator(doc);
            LightingSummary empty = calculator.CalculateRoomWithParameters(roomC, new LightingCalculator(), 0.8);
            calculator.CalculateRoomWithParameters(roomA, new LightingCalculator { UseRadiosity = false }, 0.8);
            // At 4.0 m the working plane is above the room, so no grid points are kept.
            LightingSummary abovePlane = calculator.CalculateRoomWithParameters(roomA, new LightingCalculator { UseRadiosity = false }, 4.0);
            // Working plane above the light origin (9 ft) but inside the room: every point is kept and unlit.
            LightingSummary unlit = calculator.CalculateRoomWithParameters(roomA, new LightingCalculator { UseRadiosity = false }, 2.9);

            // A room without fixtures reports zeros, the status "AUCUN LUMINAIRE" and no glare
            // note.
            Assert.Equal((0, 0.0, 0.0, false, "AUCUN LUMINAIRE"), (empty.LuminaireCount(), empty.AverageIlluminance(), empty.TotalPower(), empty.IsCompliant(), empty.ComplianceStatus()));
            Assert.Empty(empty.MeasurePoints());
            Assert.Null(empty.GlareRating());
            Assert.Null(empty.GlareNote());

            Assert.Empty(abovePlane.MeasurePoints());
            // Without grid points, average illuminance is expected to be 4000 × 0.7 / area, and
            // both uniformity values are 0.7.
            Assert.Equal(4000 * 0.7 / abovePlane.RoomArea(), abovePlane.AverageIlluminance(), 9);
            Assert.Equal((0.7, 0.7, false), (abovePlane.UniformityRatio(), abovePlane.LocalUniformity(), abovePlane.IsCompliant()));
            Assert.Equal(0, abovePlane.MountingHeight());

            Assert.Equal(9, unlit.MeasurePoints().Count);
            // Uniformity is 0 rather than 0 / 0 when every point is unlit.
            Assert.Equal((0.0, 0.0, false), (unlit.AverageIlluminance(), unlit.UniformityRatio(), unlit.IsCompliant()));
        }

        [Fact]
        public void CalculateRoomUsesTheFloorOneMetreGridAndRadiosity()
        {
            // CalculateRoom defaults to a floor-level plane (0 m), a 3 × 3 grid and radiosity,
            // which is why samples are present.
            LightingSummary s = new RoomLightingCalculator(doc).CalculateRoom(roomB);

            Assert.Equal(0, s.WorkPlaneHeight());
            AssertGrid(s, roomB, 0, 3);
            Assert.Equal("UGR indisponible: fichier IES manquant", s.GlareNote());
            Assert.NotEmpty(s.Samples());
        }

        [Fact]
        public void NamesFixturesWithoutProfileOnceSorted()
        {
            // Zeta supplies MANUFACTURER and MODEL and names its fixtures "Zeta - Z-9". Bare's
            // maker "Inconnu" falls back to the type name, and downlights with no maker become
            // "family - type".
            FamilySymbol zeta = TestModel.AddType(doc, "RlpZ", "Z type", new Parameter("MANUFACTURER", "Zeta"), new Parameter("MODEL", "Z-9"));
            FamilySymbol bare = TestModel.AddType(doc, "RlpBare", "Bare", new Parameter("MANUFACTURER", "Inconnu"));
            TestModel.AddFixture(doc, zeta, 1, 1, roomA);
            TestModel.AddFixture(doc, zeta, 21, 1, roomB);
            TestModel.AddFixture(doc, bare, 41, 1, roomC);

            List<string> names = new RoomLightingCalculator(doc).GetLuminaireNames(new[] { roomA, roomB, roomC });

            // Each name appears once, in sorted order, even though Zeta and the downlight are
            // placed several times. The profiled panel is absent.
            Assert.Equal(new[] { "Bare", "RlpDown - Downlight 800", "Zeta - Z-9" }, names);
        }

        /// <summary>
        /// Rooms are squares of side Side, so this is the X of the room's centre line.
        /// </summary>
        private static double Centre(Room room) => room.get_BoundingBox(null).Min.X + TestModel.Side / 2;

        private static double Ies(double theta) => Interpolate(IesAngles, IesCandela, theta);

        /// <summary>
        /// Spreads 800 lm over the solid angle of a 30° half-angle cone, times 1.8 and cos θ. At θ
        /// = 0 this gives 800 / 0.8418 × 1.8 ≈ 1710.6 cd. The assertion ensures that grid points
        /// stay within 60°.
        /// </summary>
        private static double Downlight(double theta)
        {
            Assert.True(theta <= 60);
            return 800 / (2 * Math.PI * (1 - Math.Cos(Math.PI / 6))) * 1.8 * Math.Cos(theta * Math.PI / 180);
        }

        /// <summary>
        /// Uses the first segment whose upper angle is at least θ. Example: θ = 45 in the IES table
        /// takes 30..60, giving 4800 + 15/30 × (2000 − 4800) = 3400. First throws if θ is past the
        /// last angle.
        /// </summary>
        private static double Interpolate(double[] angles, double[] values, double theta)
        {
            int i = Enumerable.Range(0, angles.Length - 1).First(j => theta <= angles[j + 1]);
            return values[i] + (theta - angles[i]) / (angles[i + 1] - angles[i]) * (values[i + 1] - values[i]);
        }

        /// <summary>
        /// Computes E = I(θ)·cosθ / d², with d converted to metres and θ = acos(dz / d) measured
        /// from the vertical below FixtureTop. The sum over all sources is then scaled by the
        /// maintenance factor.
        /// </summary>
        private static double Direct(PointPair p, double maintenance, params (double X, double Y, Func<double, double> Intensity)[] sources)
        {
            double lux = 0;
            foreach (var s in sources)
            {
                double dz = TestModel.FixtureTop - p.Z();
                double d = Math.Sqrt(Math.Pow(s.X - p.X(), 2) + Math.Pow(s.Y - p.Y(), 2) + dz * dz);
                double dm = d * 0.3048;
                lux += s.Intensity(Math.Acos(dz / d) * 180 / Math.PI) * (dz / d) / (dm * dm);
            }
            return lux * maintenance;
        }

        /// <summary>
        /// Points run X-major: i / cells steps along X and i % cells along Y. With cells = 3, i = 4
        /// is the centre point. Z is the room's min plus the height converted to feet.
        /// </summary>
        private static void AssertGrid(LightingSummary s, Room room, double height, int cells, double first = Step / 2)
        {
            XYZ min = room.get_BoundingBox(null).Min;
            Assert.Equal(cells * cells, s.MeasurePoints().Count);
            for (int i = 0; i < s.MeasurePoints().Count; i++)
            {
                PointPair p = s.MeasurePoints()[i];
                Assert.Equal(min.X + first + i / cells * Step, p.X(), 9);
                Assert.Equal(min.Y + first + i % cells * Step, p.Y(), 9);
                Assert.Equal(min.Z + height * TestModel.FeetPerMetre, p.Z(), 9);
            }
        }

        /// <summary>
        /// Neighbours are other points within 1.5 m horizontally. Local uniformity is the minimum,
        /// over points with at least four neighbours, of a point's value divided by its neighbours'
        /// mean, starting from 1.0.
        /// </summary>
        private static void AssertStatistics(LightingSummary s, double[] expected)
        {
            List<PointPair> points = s.MeasurePoints();
            for (int i = 0; i < points.Count; i++) Assert.Equal(expected[i], points[i].Lux(), 6);
            double avg = expected.Average();
            double local = 1.0;
            for (int i = 0; i < points.Count; i++)
            {
                var near = Enumerable.Range(0, points.Count).Where(j => j != i
                    && Math.Sqrt(Math.Pow(points[j].X() - points[i].X(), 2) + Math.Pow(points[j].Y() - points[i].Y(), 2)) <= 1.5 * TestModel.FeetPerMetre).ToList();
                if (near.Count >= 4) local = Math.Min(local, expected[i] / near.Average(j => expected[j]));
            }
            Assert.Equal(avg, s.AverageIlluminance(), 6);
            Assert.Equal(expected.Min(), s.MinimumIlluminance(), 6);
            Assert.Equal(expected.Max(), s.MaximumIlluminance(), 6);
            Assert.Equal(expected.Min() / avg, s.UniformityRatio(), 9);
            Assert.Equal(local, s.LocalUniformity(), 9);
            // Requiring local < 1 ensures the grid is uneven enough for the neighbour rule to be
            // exercised.
            Assert.True(local < 1);
        }
    }
}
