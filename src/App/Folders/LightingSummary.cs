using System.Collections.Generic;
using RevitLightingPlugin.Models;

namespace App.Folders
{
    /// <summary>
    /// Сводные данные расчета освещенности
    /// </summary>
    public class LightingSummary
    {
        public string SourceFile { get; set; }

        public string ProjectName { get; set; }

        public double MountingHeight { get; set; }

        public int LuminaireCount { get; set; }

        public double Spacing { get; set; }

        public double AreaLength { get; set; }

        public double AreaWidth { get; set; }

        public double WorkPlaneHeight { get; set; }

        public bool IsCompliant { get; set; }

        public string Notes { get; set; }

        public List<LuminaireInfo> Luminaires { get; set; }

        public List<PointPair> MeasurePoints { get; set; }

        public double TargetIlluminance { get; set; }

        public double MinimumIlluminance { get; set; }

        public double MaximumIlluminance { get; set; }

        public double AverageIlluminance { get; set; }

        /// <summary>
        /// Nullable, so "no reference value" (null) stays distinct from a reference value of zero.
        /// </summary>
        public double? ReferenceValue { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// Samples is initialised here, and Luminaires and MeasurePoints in the constructor, so a
        /// new summary starts with three empty lists rather than nulls.
        /// </summary>
        public List<SampleMetrics> Samples { get; set; } = new List<SampleMetrics>();

        public LightingSummary()
        {
            Luminaires = new List<LuminaireInfo>();
            MeasurePoints = new List<PointPair>();
        }
    }
}
