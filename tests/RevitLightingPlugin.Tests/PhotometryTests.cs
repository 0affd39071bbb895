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
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static Record Quadrant(AntennaPattern.SystemKind system = AntennaPattern.SystemKind.Planar)
        {
            return new Record
            {
                CoordinateSystem = system,
                AzimuthAngles = new List<double> { 0, 90 },
                ElevationAngles = new List<double> { 0, 45, 90 },
                GainTable = new List<List<double>> { new List<double> { 100, 50 }, new List<double> { 200, 100 }, new List<double> { 300, 150 } }
            };
        }

        [Fact]
        public void LoadsIesFileAndInterpolatesIt()
        {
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

            Assert.Equal("panel.ies", p.FileName);
            Assert.Equal("Acme", p.Manufacturer);
            Assert.Equal("Panel 600", p.Description);
            Assert.Equal("P-600", p.Model);
            Assert.Equal("test note", p.Comment);
            Assert.Equal("CAT-1", p.Standard);
            Assert.Equal("Recessed", p.AntennaType);
            Assert.Equal(new DateTime(2021, 3, 4), p.ReleaseDate);
            Assert.Equal(2.4, p.Frequency);
            Assert.Equal(2, p.Band);
            Assert.Equal(2.4 * 2, p.Span, 9);
            Assert.Equal(2.4 * 2 / 40, p.Ratio, 9);
            Assert.Equal(2, p.Factor);
            Assert.Equal(AntennaPattern.SystemKind.Planar, p.CoordinateSystem);
            Assert.Equal(AntennaPattern.GainUnit.Degrees, p.Units);
            Assert.Equal(new[] { 0.6, 0.5, 0.1, 0.95, 1, 40 }, new[] { p.Gain, p.Beamwidth, p.Tilt, p.Offset, p.Tolerance, p.Step });
            Assert.Equal(new[] { 0.0, 90 }, p.AzimuthAngles);
            Assert.Equal(new[] { 0.0, 45, 90 }, p.ElevationAngles);
            Assert.Equal(Quadrant().GainTable, p.GainTable);
            Assert.Equal(300, p.MaxGain);
            Assert.Equal(50, p.MinGain);
            Assert.Equal((100 + 50 + 200 + 100 + 300 + 150) / 6.0, p.AverageGain, 9);
            Assert.Equal((100 + 50) / 2.0 * 2, AntennaPattern.GetGain(p, 45, 0), 9);
        }

        [Fact]
        public void AlternateKeysTiltWithoutNoneAndParameterFallbacks()
        {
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
            Assert.Equal("second", p.Standard);
            Assert.Equal("t2", p.AntennaType);
            Assert.Equal(new DateTime(2020, 5, 6), p.ReleaseDate);
            Assert.Equal(1500, p.Frequency);
            Assert.Equal(1, p.Band);
            Assert.Equal(1500, p.Span);
            Assert.Equal(0, p.Ratio);
            Assert.Equal(1, p.Factor);
            Assert.Equal(AntennaPattern.SystemKind.Spherical, p.CoordinateSystem);
            Assert.Equal(AntennaPattern.GainUnit.Radians, p.Units);
            Assert.Equal(new[] { 5.0 }, Assert.Single(p.GainTable));
        }

        [Fact]
        public void MissingFileAndHeaderCheck()
        {
            string missing = Path.Combine(dir, "none.ies");
            Assert.Throws<FileNotFoundException>(() => AntennaPattern.Load(missing));
            Assert.False(AntennaPattern.IsPatternFile(missing));
            Assert.True(AntennaPattern.IsPatternFile(Write("low.ies", "x", "[tilt]=none")));
            Assert.False(AntennaPattern.IsPatternFile(Write("late.ies", Enumerable.Repeat("x", 20).Concat(new[] { "[TILT]" }).ToArray())));
        }

        [Fact]
        public void GetGainFoldsSymmetricHorizontalAngles()
        {
            Record quadrant = Quadrant();
            double at60 = 150 + (60 - 45) / 45.0 * (225 - 150);
            Assert.Equal(at60, AntennaPattern.GetGain(quadrant, 45, 60), 9);
            Assert.Equal(at60, AntennaPattern.GetGain(quadrant, 45, 120), 9);
            Assert.Equal(at60, AntennaPattern.GetGain(quadrant, 45, 300), 9);
            Assert.Equal(at60, AntennaPattern.GetGain(quadrant, 45, -60), 9);
            Assert.Equal(50, AntennaPattern.GetGain(quadrant, 120, 0), 9);

            var half = new Record
            {
                AzimuthAngles = new List<double> { 0 },
                ElevationAngles = new List<double> { 0, 90, 180 },
                GainTable = new List<List<double>> { new List<double> { 10 }, new List<double> { 20 }, new List<double> { 30 } }
            };
            Assert.Equal(20, AntennaPattern.GetGain(half, 0, 270), 9);
            Assert.Equal(20 + 70 / 90.0 * 10, AntennaPattern.GetGain(half, 0, 200), 9);

            half.ElevationAngles.Add(270);
            half.GainTable.Add(new List<double> { 40 });
            Assert.Equal((40 + 10) / 2.0, AntennaPattern.GetGain(half, 0, 315), 9);
        }

        [Fact]
        public void GetGainSphericalAndEmpty()
        {
            Record spherical = Quadrant(AntennaPattern.SystemKind.Spherical);
            Assert.Equal(AntennaPattern.GetGain(Quadrant(), 0, 90), AntennaPattern.GetGain(spherical, 90, 0), 9);
            Assert.Equal(100, AntennaPattern.GetGain(spherical, 0, 0), 9);
            Assert.Equal(0, AntennaPattern.GetGain(new Record(), 45, 45));
        }
    }

    public class RoomPresetTests
    {
        [Fact]
        public void KnownActivityGivesItsPreset()
        {
            RoomPreset preset = RoomPreset.ResolvePreset("Mine", "dS");
            Assert.Equal(500, preset.GetIlluminance());
            Assert.Equal(0.6, preset.GetRatio());
            Assert.Equal("dS", preset.GetDescription());
            Assert.Equal(Localization.Strings.cp(), preset.GetPresetName());
        }

        [Fact]
        public void UnknownActivityFallsBackToDefaults()
        {
            RoomPreset preset = RoomPreset.ResolvePreset("Mine", "other");
            Assert.Equal("Mine", preset.GetPresetName());
            Assert.Equal("other", preset.GetDescription());
            Assert.Equal(300, preset.GetIlluminance());
            Assert.Equal(0.4, preset.GetRatio());
            Assert.Throws<ArgumentNullException>(() => RoomPreset.ResolvePreset("Mine", null));
        }
    }
}
