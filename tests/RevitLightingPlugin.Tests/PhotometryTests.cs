/*
 * Exercises AntennaPattern, which reads .ies files into a PatternRecord and interpolates
 * intensities from it, and RoomPreset.ResolvePreset, which maps an activity to a required
 * illuminance and uniformity ratio. The parsing tests write their input into a fresh temp folder.
 * Each file follows the layout of keyword lines, a TILT line, a line of ten numbers, a line of
 * three, then vertical angles, horizontal angles and one candela row per horizontal angle.
 * Quadrant builds a record in memory, so interpolation and angle folding can be checked without
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Antennas;
using Xunit;
using Record = Antennas.AntennaPattern.PatternRecord;

namespace RevitLightingPlugin.Tests
{
    public class AntennaPatternTests
    {
        /// <summary>
        /// Created once per test, because xUnit builds a new class instance for every test.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Three horizontal planes at 0, 45 and 90 degrees, each a row of values at vertical 0 and
        /// 90; every row halves from 0 to 90, so interpolated values are easy to work out by hand.
        /// </summary>
        private static Record Quadrant(AntennaPattern.SystemKind system = AntennaPattern.SystemKind.Planar)
        {
            return new Record
            {
                CoordinateSystem = system,
                VerticalAngles = new List<double> { 0, 90 },
                HorizontalAngles = new List<double> { 0, 45, 90 },
                CandelaTable = new List<List<double>> { new List<double> { 100, 50 }, new List<double> { 200, 100 }, new List<double> { 300, 150 } }
            };
        }

        [Fact]
        public void LoadsIesFileAndInterpolatesIt()
        {
            // The number line holds 2 lamps, 3000, multiplier 2, 2 vertical and 3 horizontal
            // angles, type 1, units 1 and a 0.6 x 0.5 x 0.1 size; the next line holds ballast
            // factor 0.95, ballast-lamp factor 1 and 40 W input.
            string path = Write("panel.ies",
                "IESNA:LM-63-2002",
                "[MANUFAC] Acme",
                "[LUMINAIRE] Panel 600",
                "[modelkey] P-600",
                "[COMMENTKEY] test note",
                "[CATALOG] CAT-1",
                "[TYPEKEY] Recessed",
                "[DATE] 2021-03-04",
                "[FREQUENCYKEY] 2.4GHz",
                "[TILT] NONE",
                "2 3000 2 2 3 1 1 0.6 0.5 0.1",
                "0.95 1 40",
                "0 90",
                "0 45 90",
                "100 50",
                "200 100",
                "300 150");
            Assert.True(AntennaPattern.IsPatternFile(path));
            Record p = AntennaPattern.Load(path);

            // Only the file name is kept, without its folder.
            Assert.Equal("panel.ies", p.FileName);
            Assert.Equal("Acme", p.Manufacturer);
            Assert.Equal("Panel 600", p.Description);
            Assert.Equal("P-600", p.Model);
            Assert.Equal("test note", p.Comment);
            Assert.Equal("CAT-1", p.Standard);
            Assert.Equal("Recessed", p.LuminaireType);
            Assert.Equal(new DateTime(2021, 3, 4), p.ReleaseDate);
            Assert.Equal(2.4, p.LumensPerLamp);
            Assert.Equal(2, p.LampCount);
            // The totals follow from the lumens per lamp: 2 lamps x 2.4 = 4.8, and 4.8 over 40 W
            // gives the efficacy.
            Assert.Equal(2.4 * 2, p.TotalLumens, 9);
            Assert.Equal(2.4 * 2 / 40, p.Efficacy, 9);
            Assert.Equal(2, p.CandelaMultiplier);
            // Photometric type 1 is read as Planar and units type 1 as Degrees; the next test
            // reads type 2 as Spherical and units 2 as Radians.
            Assert.Equal(AntennaPattern.SystemKind.Planar, p.CoordinateSystem);
            Assert.Equal(AntennaPattern.GainUnit.Degrees, p.Units);
            Assert.Equal(new[] { 0.6, 0.5, 0.1, 0.95, 1, 40 }, new[] { p.Width, p.Length, p.Height, p.BallastFactor, p.BallastLampFactor, p.InputWatts });
            Assert.Equal(new[] { 0.0, 90 }, p.VerticalAngles);
            Assert.Equal(new[] { 0.0, 45, 90 }, p.HorizontalAngles);
            Assert.Equal(Quadrant().CandelaTable, p.CandelaTable);
            // Max, min and average are taken over the six stored values before the multiplier:
            // 300, 50 and 900 / 6 = 150.
            Assert.Equal(300, p.MaxCandela);
            Assert.Equal(50, p.MinCandela);
            Assert.Equal((100 + 50 + 200 + 100 + 300 + 150) / 6.0, p.AverageCandela, 9);
            // Vertical 45 in plane 0 lies halfway between 100 and 50, giving 75, and the
            // multiplier of 2 makes it 150.
            Assert.Equal((100 + 50) / 2.0 * 2, AntennaPattern.GetIntensity(p, 45, 0), 9);
        }

        [Fact]
        public void AlternateKeysTiltWithoutNoneAndParameterFallbacks()
        {
            // Alternate keywords with both CATALOG and STANDARDALTKEY, TILT=INCLUDE followed
            // straight by the number line, zero lamps, multiplier 0, type 2, units 2, zero input
            // watts and one candela value of 5.
            Record p = AntennaPattern.Load(Write("alt.ies",
                "[MODELALTKEY] M2",
                "[COMMENTALTKEY] c2",
                "[CATALOG] first",
                "[STANDARDALTKEY] second",
                "[TYPEALTKEY] t2",
                "[DATEALTKEY] 2020-05-06",
                "[TILT] INCLUDE",
                "0 1500 0 1 1 2 2 0 0 0",
                "1 1 0",
                "0",
                "0",
                "5"));
            Assert.Equal("M2", p.Model);
            Assert.Equal("c2", p.Comment);
            // When both CATALOG and STANDARDALTKEY are present, the STANDARDALTKEY value is the
            // one kept.
            Assert.Equal("second", p.Standard);
            Assert.Equal("t2", p.LuminaireType);
            Assert.Equal(new DateTime(2020, 5, 6), p.ReleaseDate);
            // With no frequency keyword, lumens per lamp comes from the number line. A lamp count
            // or multiplier of 0 comes back as 1, so the total is 1 x 1500. Zero input watts gives
            // an efficacy of 0 rather than a division by zero.
            Assert.Equal(1500, p.LumensPerLamp);
            Assert.Equal(1, p.LampCount);
            Assert.Equal(1500, p.TotalLumens);
            Assert.Equal(0, p.Efficacy);
            Assert.Equal(1, p.CandelaMultiplier);
            Assert.Equal(AntennaPattern.SystemKind.Spherical, p.CoordinateSystem);
            Assert.Equal(AntennaPattern.GainUnit.Radians, p.Units);
            Assert.Equal(new[] { 5.0 }, Assert.Single(p.CandelaTable));
        }

        [Fact]
        public void MissingFileAndHeaderCheck()
        {
            string missing = Path.Combine(dir, "none.ies");
            // Load throws for a file that doesn't exist, while IsPatternFile simply returns false
            // for it.
            Assert.Throws<FileNotFoundException>(() => AntennaPattern.Load(missing));
            Assert.False(AntennaPattern.IsPatternFile(missing));
            Assert.True(AntennaPattern.IsPatternFile(Write("low.ies", "x", "[tilt]=none")));
            Assert.False(AntennaPattern.IsPatternFile(Write("late.ies", Enumerable.Repeat("x", 20).Concat(new[] { "[TILT]" }).ToArray())));
        }

        [Fact]
        public void GetIntensityFoldsSymmetricHorizontalAngles()
        {
            Record quadrant = Quadrant();
            // 60 lies between planes 45 and 90, whose values at vertical 45 are 150 and 225, so
            // 150 + 15/45 x 75 = 175.
            double at60 = 150 + (60 - 45) / 45.0 * (225 - 150);
            Assert.Equal(at60, AntennaPattern.GetIntensity(quadrant, 45, 60), 9);
            // 120 folds to 180 - 120 = 60, 300 to 360 - 300 = 60 and -60 to 60, so a quadrant of
            // planes covers the full circle.
            Assert.Equal(at60, AntennaPattern.GetIntensity(quadrant, 45, 120), 9);
            Assert.Equal(at60, AntennaPattern.GetIntensity(quadrant, 45, 300), 9);
            Assert.Equal(at60, AntennaPattern.GetIntensity(quadrant, 45, -60), 9);
            // Vertical 120 lies past the last angle, 90, and takes plane 0's value at 90, which is
            // 50.
            Assert.Equal(50, AntennaPattern.GetIntensity(quadrant, 120, 0), 9);

            // With planes from 0 to 180 only, angles past 180 mirror back: 270 becomes 90, giving
            // 20, and 200 becomes 160, giving 20 + 70/90 x 10.
            var half = new Record
            {
                VerticalAngles = new List<double> { 0 },
                HorizontalAngles = new List<double> { 0, 90, 180 },
                CandelaTable = new List<List<double>> { new List<double> { 10 }, new List<double> { 20 }, new List<double> { 30 } }
            };
            Assert.Equal(20, AntennaPattern.GetIntensity(half, 0, 270), 9);
            Assert.Equal(20 + 70 / 90.0 * 10, AntennaPattern.GetIntensity(half, 0, 200), 9);

            // Once a 270 plane exists, 315 is no longer mirrored but interpolated between 270 and
            // the wrap to 0, halfway between 40 and 10.
            half.HorizontalAngles.Add(270);
            half.CandelaTable.Add(new List<double> { 40 });
            Assert.Equal((40 + 10) / 2.0, AntennaPattern.GetIntensity(half, 0, 315), 9);
        }

        [Fact]
        public void GetIntensitySphericalAndEmpty()
        {
            Record spherical = Quadrant(AntennaPattern.SystemKind.Spherical);
            // For a spherical record the two angle arguments swap roles: 90 in the first position
            // selects the 90 plane, matching the planar call with 90 in the second position, 300.
            Assert.Equal(AntennaPattern.GetIntensity(Quadrant(), 0, 90), AntennaPattern.GetIntensity(spherical, 90, 0), 9);
            Assert.Equal(100, AntennaPattern.GetIntensity(spherical, 0, 0), 9);
            // A record with no angles or values yields 0 instead of throwing.
            Assert.Equal(0, AntennaPattern.GetIntensity(new Record(), 45, 45));
        }
    }

    public class RoomPresetTests
    {
        [Fact]
        public void KnownActivityGivesItsPreset()
        {
            // A known activity sets 500 lx, ratio 0.6 and the activity as its description, and the
            // name comes from the localized string rather than the first argument.
            RoomPreset preset = RoomPreset.ResolvePreset("Mine", "dS");
            Assert.Equal(500, preset.GetIlluminance());
            Assert.Equal(0.6, preset.GetRatio());
            Assert.Equal("dS", preset.GetDescription());
            Assert.Equal(Localization.Strings.cp(), preset.GetPresetName());
        }

        [Fact]
        public void UnknownActivityFallsBackToDefaults()
        {
            // An unknown activity keeps the given name and activity and falls back to 300 lx and
            // 0.4, while a null activity throws instead of falling back.
            RoomPreset preset = RoomPreset.ResolvePreset("Mine", "other");
            Assert.Equal("Mine", preset.GetPresetName());
            Assert.Equal("other", preset.GetDescription());
            Assert.Equal(300, preset.GetIlluminance());
            Assert.Equal(0.4, preset.GetRatio());
            Assert.Throws<ArgumentNullException>(() => RoomPreset.ResolvePreset("Mine", null));
        }
    }
}
