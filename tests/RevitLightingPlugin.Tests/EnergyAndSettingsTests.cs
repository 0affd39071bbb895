/*
 * Exercises the energy arithmetic and the settings object that feeds it.
 * EnergyCalculator.Calculate takes a power, a surface and a LightingCalculator, and picks the hour
 * profile, dimming and emergency factors from those settings to fill a LightingResult. A null
 * LightingCalculator behaves like a default one. LightingCalculator's factor lookup and copy
 * helpers, the static LightingSession readiness check and LightingResult2's percentage getters are
 * tested on their own. LightingSession holds static state, so its test clears that state
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Antennas;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Xunit;

namespace RevitLightingPlugin.Tests
{
    public class EnergyCalculatorTests
    {
        [Fact]
        public void DefaultSettingsTakeDefaultProfile()
        {
            // Default settings give 1000 × (2250 + 250) / 1000 = 2500 with no dimming applied, and
            // a density of 2500 / 50 = 50.
            LightingResult r = EnergyCalculator.Calculate(1000, 50, new LightingCalculator());
            Assert.Equal("Ex", r.ProfileName);
            Assert.Equal(1000 * (2250 + 250) / 1000.0, r.EnergyConsumption, 9);
            Assert.Equal(r.EnergyConsumption / 50, r.EnergyDensity, 9);
            Assert.Equal("Projecteur", r.Description);
            // A null settings object must give the same consumption as a default one.
            Assert.Equal(r.EnergyConsumption, EnergyCalculator.Calculate(1000, 50, null).EnergyConsumption, 9);
        }

        /// <summary>
        /// Stages 2 to 4 pick their own hours and keep dimming at 1.0 even though the control is
        /// PlateeLongue; stage -2 falls back to the default hours and keeps PlateeLongue's 0.9.
        /// Stage 2 gives 200 × (3000 + 2000) × 1.0 / 1000 = 1000, and stage -2 gives 200 × 2500 ×
        /// 0.9 / 1000 = 450.
        /// </summary>
        [Theory]
        [InlineData(-2, "Ex", 2250, 250, 0.9)]
        [InlineData(2, "Ek", 3000, 2000, 1.0)]
        [InlineData(3, "Eo", 2500, 1500, 1.0)]
        [InlineData(4, "EX", 3000, 2000, 1.0)]
        public void StageSelectsPowerProfile(int stage, string name, double max, double min, double dimming)
        {
            var settings = new LightingCalculator { Stage = stage, Control = ControlKind.PlateeLongue };
            LightingResult r = EnergyCalculator.Calculate(200, 10, settings);
            Assert.Equal(name, r.ProfileName);
            Assert.Equal(max, r.DaytimeHours);
            Assert.Equal(min, r.NightHours);
            Assert.Equal(dimming, r.DimmingFactor, 9);
            Assert.Equal(200 * (max + min) * dimming / 1000, r.EnergyConsumption, 9);
        }

        /// <summary>
        /// Each control sets its own dimming factor and label; with the default hours, PlateeCarree
        /// gives 1000 × 2500 × 0.8 / 1000 = 2000.
        /// </summary>
        [Theory]
        [InlineData(ControlKind.PlateeLongue, 0.9, "Réflectoire")]
        [InlineData(ControlKind.PlateeCarree, 0.8, "Diffuseur")]
        public void ControlSetsDimmingAndLabel(ControlKind control, double factor, string label)
        {
            LightingResult r = EnergyCalculator.Calculate(1000, 10, new LightingCalculator { Control = control });
            Assert.Equal(factor, r.DimmingFactor, 9);
            Assert.Equal(label, r.Description);
            Assert.Equal(1000 * (2250 + 250) * factor / 1000, r.EnergyConsumption, 9);
        }

        [Fact]
        public void EmergencyAveragesOneWithEffectiveFactor()
        {
            var settings = new LightingCalculator { HasEmergency = true, MaintenanceFactor = 0.6 };
            LightingResult r = EnergyCalculator.Calculate(1000, 10, settings);
            // The emergency factor averages 1 with the effective factor: (1 + 0.6) / 2 = 0.8, so
            // consumption is 1000 × 0.8 × 2500 / 1000 = 2000.
            Assert.Equal((1 + 0.6) / 2, r.EmergencyFactor, 9);
            Assert.Equal(1000 * r.EmergencyFactor * 2500 / 1000, r.EnergyConsumption, 9);
            Assert.Equal("Projecteur + état initial", r.Description);

            // A margin of 0 is out of range, so the effective factor falls back to the table value
            // that LookupCoefficient returns.
            settings.MaintenanceFactor = 0;
            Assert.Equal((1 + settings.LookupCoefficient()) / 2, EnergyCalculator.Calculate(1000, 10, settings).EmergencyFactor, 9);
        }

        [Fact]
        public void ZeroOrNegativeSurfaceGivesZeroDensity()
        {
            // A zero surface yields a density of 0 rather than a division by zero.
            Assert.Equal(0, EnergyCalculator.Calculate(1000, 0, null).EnergyDensity);
        }
    }

    public class LightingSessionTests
    {
        [Fact]
        public void ReadyNeedsRoomsAndSettings()
        {
            var room = new Room(new Level("L1", 0), "Office", "101",
                new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(10, 10, 10) });
            // LightingSession is static and shared across tests; the finally block clears both
            // values so later tests start unready.
            try
            {
                // Readiness needs a non-empty room list and non-null settings; null rooms, an
                // empty list or null settings each leave the session unready.
                LightingSession.SetRooms(null);
                LightingSession.SetSettings(new LightingCalculator());
                Assert.False(LightingSession.IsReady());
                LightingSession.SetRooms(new List<Room>());
                Assert.False(LightingSession.IsReady());
                LightingSession.SetRooms(new List<Room> { room });
                Assert.True(LightingSession.IsReady());
                LightingSession.SetSettings(null);
                Assert.False(LightingSession.IsReady());
            }
            finally
            {
                LightingSession.SetRooms(null);
                LightingSession.SetSettings(null);
            }
        }
    }

    public class LightingCalculatorTests
    {
        [Fact]
        public void EffectiveFactorUsesMarginInRangeElseTable()
        {
            var settings = new LightingCalculator();
            // Fresh settings give DefaultCoefficient, and a margin of 1.0 lies in range and is
            // used as is.
            Assert.Equal(LightingCalculator.DefaultCoefficient, settings.EffectiveFactor());
            settings.MaintenanceFactor = 1.0;
            Assert.Equal(1.0, settings.EffectiveFactor());

            // Out-of-range margins such as 0 and 1.5 fall back to the table entry for mounting 1
            // and source 2, which is 0.82.
            settings.Mounting = (MountingKind)1;
            settings.Source = (LightSourceKind)2;
            foreach (double margin in new[] { 0.0, 1.5 })
            {
                settings.MaintenanceFactor = margin;
                Assert.Equal(0.82, settings.EffectiveFactor());
            }
            settings.Mounting = (MountingKind)3;
            // Mounting 3 lies past the table, so the lookup throws instead of clamping.
            Assert.Throws<IndexOutOfRangeException>(() => settings.EffectiveFactor());
        }

        [Fact]
        public void CopiesChangeOnlyTheirOwnValues()
        {
            var settings = new LightingCalculator { Description = "D", WorkPlaneHeights = new List<double> { 7 } };
            // WithWorkPlaneHeight returns a copy: the original list stays { 7 } and Description is
            // carried over. With the flag set, 5 gets a second 0.0 entry but 0.005 does not; with
            // the flag clear, only the given height remains.
            LightingCalculator five = settings.WithWorkPlaneHeight(5, true);
            Assert.Equal(new[] { 5.0, 0.0 }, five.WorkPlaneHeights);
            Assert.Equal(5, five.PrimaryHeight);
            Assert.Equal("D", five.Description);
            Assert.Equal(new[] { 7.0 }, settings.WorkPlaneHeights);
            Assert.Equal(new[] { 0.005 }, settings.WithWorkPlaneHeight(0.005, true).WorkPlaneHeights);
            Assert.Equal(new[] { 5.0 }, settings.WithWorkPlaneHeight(5, false).WorkPlaneHeights);

            // WithMaintenanceFactor changes only the copy's factor, and the copy shares the very
            // same height list, so editing one list edits the other.
            LightingCalculator margin = settings.WithMaintenanceFactor(0.7);
            Assert.Equal(0.7, margin.EffectiveFactor());
            Assert.Equal(LightingCalculator.DefaultCoefficient, settings.MaintenanceFactor);
            Assert.Same(settings.WorkPlaneHeights, margin.WorkPlaneHeights);
        }

        [Fact]
        public void PrimaryHeightReadsAndWritesFirstEntry()
        {
            // PrimaryHeight reads 0 for a null or empty list. Written on a null list, it creates a
            // one-item list; otherwise it overwrites only the first entry.
            var settings = new LightingCalculator { WorkPlaneHeights = null };
            Assert.Equal(0, settings.PrimaryHeight);
            settings.PrimaryHeight = 3;
            Assert.Equal(new[] { 3.0 }, settings.WorkPlaneHeights);
            settings.WorkPlaneHeights = new List<double> { 1, 2 };
            settings.PrimaryHeight = 9;
            Assert.Equal(new[] { 9.0, 2.0 }, settings.WorkPlaneHeights);
            settings.WorkPlaneHeights.Clear();
            Assert.Equal(0, settings.PrimaryHeight);
        }
    }

    public class LightingResult2Tests
    {
        [Fact]
        public void PercentagesOfArea()
        {
            var result = new LightingResult2();
            result.SetArea(40);
            result.SetTotalPower(1200);
            result.SetCoveredArea(30);
            // Both percentages divide by area: 1200 / 40 × 100 = 3000 and 30 / 40 × 100 = 75.
            Assert.Equal(1200.0 / 40 * 100, result.GetPowerDensityPercent(), 9);
            Assert.Equal(30.0 / 40 * 100, result.GetCoveragePercent(), 9);
        }

        [Fact]
        public void ZeroOrNegativeAreaGivesZero()
        {
            var result = new LightingResult2();
            result.SetTotalPower(1200);
            result.SetCoveredArea(30);
            // Area is never set here, so both getters take the zero-area branch and return 0.
            Assert.Equal(0, result.GetPowerDensityPercent());
            Assert.Equal(0, result.GetCoveragePercent());
        }
    }
}
