/*
 * Checks the glare rating and the radiosity pipeline. ComputeGlareRating sums one term per light
 * source in front of an observer, and Term recomputes that term independently so the rating can be
 * compared with it. The radiosity steps run in order: CreatePatches tiles a room box into patches,
 * BuildFormFactors fills the patch-to-patch matrix, SolveRadiosity iterates patch radiosities in
 * place, and the irradiance methods sum patch radiosities at a point. Box positions are in feet,
 * while areas and irradiance distances are in metres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Antennas;
using App.Folders;
using Autodesk.Revit.DB;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    public class GlareAndRadiosityTests
    {
        /// <summary>
        /// Builds a 0.6 × 0.6 × 0.1 source whose intensity is 1000 in every direction, so its
        /// luminance depends only on the area seen.
        /// </summary>
        private static LightSource Source(double x, double y, double z, bool circular = false) => new LightSource
        {
            PositionX = x, PositionY = y, PositionZ = z, Length = 0.6, Width = 0.6, Height = 0.1,
            IsCircular = circular, Pattern = (theta, phi) => 1000
        };

        /// <summary>
        /// One term of the rating, L²·ω / p². With I = 1000, L = I / seen area and ω = seen area /
        /// d², the term becomes I² / (seen · d²), divided by the squared position index p.
        /// </summary>
        private static double Term(Observer o, LightSource s)
        {
            double rx = s.PositionX - o.PositionX, ry = s.PositionY - o.PositionY, rz = s.PositionZ - o.PositionZ;
            double dist = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            // a is the source's angle off the vertical toward the side, and b is its angle from
            // the line of sight along x, both in degrees; together they feed the exponential
            // position index.
            double a = Math.Atan2(Math.Abs(ry), rz) * 180 / Math.PI;
            double b = Math.Atan2(Math.Sqrt(ry * ry + rz * rz), rx) * 180 / Math.PI;
            double position = Math.Exp((35.2 - 0.31889 * a - 1.22 * Math.Exp(-2 * a / 9)) * 1e-3 * b + (21 + 0.26667 * a - 0.002963 * a * a) * 1e-5 * b * b);
            double cos = rz / dist, sin = Math.Sqrt(1 - cos * cos), phi = Math.Atan2(-ry, -rx);
            // The projected area seen by the observer is the bottom face scaled by the cosine plus
            // the side faces scaled by the sine; circular sources use a disc and a single side
            // band.
            double seen = s.IsCircular
                ? Math.PI * s.Width * s.Width / 4 * cos + s.Height * s.Width * sin
                : s.Length * s.Width * cos + s.Height * (s.Width * Math.Abs(sin * Math.Cos(phi)) + s.Length * Math.Abs(sin * Math.Sin(phi)));
            return 1000.0 * 1000.0 / (seen * dist * dist) / (position * position);
        }

        [Fact]
        public void GlareRatingSumsTheSourcesAheadOfTheObserver()
        {
            var observer = new Observer { PositionZ = 1.2, BackgroundLuminance = 20 };
            LightSource ahead = Source(3, 0, 2.8), aside = Source(2, 1.5, 2.8, circular: true);

            // Only sources ahead and above eye level count. The one behind (x = -3) and the one at
            // eye height (z = 1.2) add nothing, so the rating is 8 · log10(0.25 / Lb · Σ) over the
            // other two.
            double rating = LevelCalculator.ComputeGlareRating(observer, new[] { ahead, aside, Source(-3, 0, 2.8), Source(3, 0, 1.2) });

            Assert.Equal(8 * Math.Log10(0.25 / 20 * (Term(observer, ahead) + Term(observer, aside))), rating, 9);
            // Turning the observer by π/2 puts a source at (0, 3) straight ahead, giving the same
            // term as the unturned source at (3, 0).
            var turned = new Observer { PositionZ = 1.2, BackgroundLuminance = 20, Heading = Math.PI / 2 };
            Assert.Equal(8 * Math.Log10(0.25 / 20 * Term(observer, ahead)), LevelCalculator.ComputeGlareRating(turned, new[] { Source(0, 3, 2.8) }), 9);
        }

        [Fact]
        public void GlareRatingIsNaNWithoutBackgroundAndZeroWithoutSourceAhead()
        {
            // A zero background luminance yields NaN, while having no source ahead yields 0 rather
            // than the logarithm of an empty sum.
            Assert.True(double.IsNaN(LevelCalculator.ComputeGlareRating(new Observer { PositionZ = 1.2 }, new[] { Source(3, 0, 2.8) })));
            Assert.Equal(0, LevelCalculator.ComputeGlareRating(new Observer { PositionZ = 1.2, BackgroundLuminance = 20 }, new[] { Source(-3, 0, 2.8), Source(3, 0, 1.2) }));
        }

        [Fact]
        public void PatchesTileEveryFaceWithClippedEdgesFacingInwards()
        {
            var box = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(7, 5, 3) };
            var settings = new LightingCalculator { CeilingReflectance = 0.7, WallReflectance = 0.5, FloorReflectance = 0.2 };

            // 0.6096 m is 2 ft, so the 7 × 5 × 3 ft box gives 4 × 3 cells on the floor and
            // ceiling, 4 × 2 on each 7 ft wall and 3 × 2 on each 5 ft wall: 2 × (12 + 8 + 6) = 52.
            List<SurfacePatch> patches = new RadiosityCalculator().CreatePatches(box, 0.6096, settings);

            // Each face's patches must cover its full area, converted from ft² to m², have a
            // normal pointing into the room and take the matching reflectance.
            var faces = new Dictionary<LightingKind, (int Count, double Area, XYZ Normal, double Reflectance)>
            {
                [LightingKind.EQ] = (12, 35, new XYZ(0, 0, 1), 0.2),
                [LightingKind.Eq] = (12, 35, new XYZ(0, 0, -1), 0.7),
                [LightingKind.Er] = (8, 21, new XYZ(0, 1, 0), 0.5),
                [LightingKind.ER] = (8, 21, new XYZ(0, -1, 0), 0.5),
                [LightingKind.Es] = (6, 15, new XYZ(1, 0, 0), 0.5),
                [LightingKind.ES] = (6, 15, new XYZ(-1, 0, 0), 0.5),
            };
            Assert.Equal(52, patches.Count);
            foreach (var face in faces)
            {
                List<SurfacePatch> own = patches.Where(p => p.GetFace() == face.Key).ToList();
                Assert.Equal(face.Value.Count, own.Count);
                Assert.Equal(face.Value.Area * 0.3048 * 0.3048, own.Sum(p => p.GetArea()), 9);
                Assert.All(own, p => Assert.Equal((face.Value.Normal.X, face.Value.Normal.Y, face.Value.Normal.Z, face.Value.Reflectance),
                    (p.GetNormal().X, p.GetNormal().Y, p.GetNormal().Z, p.GetReflectance())));
            }
            // The last floor cell is clipped to 1 × 1 ft, giving centre (6.5, 4.5, 0), half sizes
            // of 0.5 ft and an area of 0.3048² m².
            SurfacePatch corner = patches.First(p => p.GetFace() == LightingKind.EQ && p.GetPosition().X > 6 && p.GetPosition().Y > 4);
            Assert.Equal((6.5, 4.5, 0.0, 0.5, 0.5, 0.3048 * 0.3048), (corner.GetPosition().X, corner.GetPosition().Y, corner.GetPosition().Z, corner.GetHalfSizeU(), corner.GetHalfSizeV(), corner.GetArea()));
        }

        [Fact]
        public void FormFactorRowsOfAClosedBoxAreRepeatableAndSumToOne()
        {
            var box = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(7, 5, 3) };
            List<SurfacePatch> patches = new RadiosityCalculator().CreatePatches(box, 0.6096, new LightingCalculator());

            // Building twice with the same constructor argument must give identical matrices.
            double[,] factors = new RadiosityCalculator(7).BuildFormFactors(patches);

            Assert.Equal(factors, new RadiosityCalculator(7).BuildFormFactors(patches));
            for (int i = 0; i < patches.Count; i++)
            {
                // In a closed box every row sums to 1, and patches on the same flat face cannot
                // see each other.
                Assert.Equal(1.0, Enumerable.Range(0, patches.Count).Sum(j => factors[i, j]), 9);
                for (int j = 0; j < patches.Count; j++)
                {
                    if (patches[i].GetFace() == patches[j].GetFace()) Assert.Equal(0.0, factors[i, j]);
                }
            }
        }

        [Fact]
        public void SolveSweepsInPlaceUntilChangesFallUnderOnePercentOrSixSweeps()
        {
            SurfacePatch Patch(double reflectance, double emission)
            {
                var p = new SurfacePatch();
                p.SetReflectance(reflectance);
                p.SetEmission(emission);
                return p;
            }
            var facing = new double[,] { { 0, 1 }, { 1, 0 } };
            var grey = new List<SurfacePatch> { Patch(0.5, 100), Patch(0.5, 0) };
            var white = new List<SurfacePatch> { Patch(1, 100), Patch(1, 0) };

            // The expected values fit sweeps of B = ρ·(E + ΣF·B) starting from zero. Grey goes
            // 50/25, 62.5/31.25, 65.625/32.8125, 66.40625/33.203125 and then
            // 66.6015625/33.30078125; that fifth sweep changes by under 1 %, so solving stops.
            // White grows by 100 each sweep and stops at the six-sweep cap, 600.
            new RadiosityCalculator().SolveRadiosity(grey, facing);
            new RadiosityCalculator().SolveRadiosity(white, facing);

            Assert.Equal((66.6015625, 33.30078125), (grey[0].GetRadiosity(), grey[1].GetRadiosity()));
            Assert.Equal((600.0, 600.0), (white[0].GetRadiosity(), white[1].GetRadiosity()));
        }

        [Fact]
        public void IrradianceCountsPatchesFacingTheReceiverAndInFrontOfIt()
        {
            SurfacePatch Patch(XYZ position, XYZ normal)
            {
                var p = new SurfacePatch();
                p.SetPosition(position);
                p.SetNormal(normal);
                p.SetArea(1);
                p.SetRadiosity(100);
                return p;
            }
            // The patches sit 2 m from the receiver, given in feet; each has an area of 1 m² and a
            // radiosity of 100.
            double twoMetres = 2 / 0.3048;
            var down = new XYZ(0, 0, -1);
            var patches = new List<SurfacePatch>
            {
                Patch(new XYZ(0, 0, twoMetres), down),
                Patch(new XYZ(twoMetres, 0, twoMetres), down),
                Patch(new XYZ(0, 0, twoMetres), new XYZ(0, 0, 1)),
                Patch(new XYZ(0, 0, -twoMetres), new XYZ(0, 0, 1)),
                Patch(new XYZ(-twoMetres, 0, 0), new XYZ(1, 0, 0)),
            };

            // The overhead patch adds 100 / π × 1 / 2², and the slanted one at 2√2 m adds 100 / π
            // × (1/√2)² / 8. Patches facing away or lying below the receiver add nothing, and the
            // side patch meets the upward-facing receiver edge-on.
            double slanted = 100 / Math.PI * 0.5 / 8;
            Assert.Equal(100 / Math.PI / 4 + slanted, RadiosityCalculator.ComputeIrradiance(new XYZ(0, 0, 0), patches), 9);
            // With the receiver tilted to (-1, 0, 1)/√2, the overhead and side patches each meet
            // it at 45°, so each adds 100 / π / 4 / √2, √2 × 100 / π / 4 in total.
            Assert.Equal(Math.Sqrt(2) * 100 / Math.PI / 4, RadiosityCalculator.ComputeIrradianceAlongNormal(new XYZ(0, 0, 0), new XYZ(-1, 0, 1).Normalize(), new List<SurfacePatch> { patches[0], patches[4] }), 9);
        }
    }
}
