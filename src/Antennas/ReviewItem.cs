/*
 * Holds everything reported for one checked room as stored values behind getter methods and setter
 * overloads of the same name. The three lists carry the per-height criteria, the luminaire groups
 * and the samples. GlareCompliant is the only value computed here: totals, densities, counts and
 * IsCompliant are all taken as set by the caller. Luminaires starts as an empty list, while
 * Criteria, Samples and Energy stay null until set.
 */
using System.Collections.Generic;
using App.Folders;

namespace Antennas
{
    /// <summary>
    /// One checked room, built by LightingCalculationCommand: its values are those of the first
    /// working-plane height.
    /// </summary>
    public class ReviewItem
    {
        public string RoomName() { return this.roomName; }
        public void RoomName(string value) { this.roomName = value; }

        public string RoomNumber() { return this.roomNumber; }
        public void RoomNumber(string value) { this.roomNumber = value; }

        public string ActivityName() { return this.activityName; }
        public void ActivityName(string value) { this.activityName = value; }

        public string Remarks() { return this.remarks; }
        public void Remarks(string value) { this.remarks = value; }

        public string PlanImagePath() { return this.planImagePath; }
        public void PlanImagePath(string value) { this.planImagePath = value; }

        public string IsometricImagePath() { return this.isometricImagePath; }
        public void IsometricImagePath(string value) { this.isometricImagePath = value; }

        public string HeatmapPath() { return this.heatmapPath; }
        public void HeatmapPath(string value) { this.heatmapPath = value; }

        public string GlareNote() { return this.glareNote; }
        public void GlareNote(string value) { this.glareNote = value; }

        public double RoomArea() { return this.roomArea; }
        public void RoomArea(double value) { this.roomArea = value; }

        public double RoomHeight() { return this.roomHeight; }
        public void RoomHeight(double value) { this.roomHeight = value; }

        public double GridSpacing() { return this.gridSpacing; }
        public void GridSpacing(double value) { this.gridSpacing = value; }

        public double WallMargin() { return this.wallMargin; }
        public void WallMargin(double value) { this.wallMargin = value; }

        /// <summary>
        /// Stored as given; nothing in this class uses it.
        /// </summary>
        public double EffectiveFactor() { return this.effectiveFactor; }
        public void EffectiveFactor(double value) { this.effectiveFactor = value; }

        /// <summary>
        /// Stored apart from AverageIlluminance; the two are set independently and nothing here
        /// relates them.
        /// </summary>
        public double Illuminance() { return this.illuminance; }
        public void Illuminance(double value) { this.illuminance = value; }

        public double AverageIlluminance() { return this.averageIlluminance; }
        public void AverageIlluminance(double value) { this.averageIlluminance = value; }

        public double MinimumIlluminance() { return this.minimumIlluminance; }
        public void MinimumIlluminance(double value) { this.minimumIlluminance = value; }

        public double MaximumIlluminance() { return this.maximumIlluminance; }
        public void MaximumIlluminance(double value) { this.maximumIlluminance = value; }

        public double Uniformity() { return this.uniformity; }
        public void Uniformity(double value) { this.uniformity = value; }

        public double UniformityRatio() { return this.uniformityRatio; }
        public void UniformityRatio(double value) { this.uniformityRatio = value; }

        public double RequiredIlluminance() { return this.requiredIlluminance; }
        public void RequiredIlluminance(double value) { this.requiredIlluminance = value; }

        public double RequiredUniformity() { return this.requiredUniformity; }
        public void RequiredUniformity(double value) { this.requiredUniformity = value; }

        /// <summary>
        /// Unlike Finding's totals, this is stored rather than summed from Luminaires, and
        /// PowerDensity is likewise not derived from it and RoomArea.
        /// </summary>
        public double TotalPower() { return this.totalPower; }
        public void TotalPower(double value) { this.totalPower = value; }

        public double PowerDensity() { return this.powerDensity; }
        public void PowerDensity(double value) { this.powerDensity = value; }

        /// <summary>
        /// Set by the caller; it is not kept in step with the counts in Luminaires.
        /// </summary>
        public int LuminaireCount() { return this.luminaireCount; }
        public void LuminaireCount(int value) { this.luminaireCount = value; }

        /// <summary>
        /// A limit of 0 or less turns the glare check in GlareCompliant off.
        /// </summary>
        public int MaxGlare() { return this.maxGlare; }
        public void MaxGlare(int value) { this.maxGlare = value; }

        /// <summary>
        /// Stored as set; it does not include GlareCompliant on its own.
        /// </summary>
        public bool IsCompliant() { return this.isCompliant; }
        public void IsCompliant(bool value) { this.isCompliant = value; }

        public bool IncludeGlare() { return this.includeGlare; }
        public void IncludeGlare(bool value) { this.includeGlare = value; }

        /// <summary>
        /// Null means no rating was computed, and GlareCompliant then passes.
        /// </summary>
        public double? GlareRating() { return this.glareRating; }
        public void GlareRating(double? value) { this.glareRating = value; }

        public List<Criterion> Criteria() { return this.criteria; }
        public void Criteria(List<Criterion> value) { this.criteria = value; }

        /// <summary>
        /// The list starts empty, so groups can be added without setting a list first.
        /// </summary>
        public List<Finding> Luminaires() { return this.luminaires; }
        public void Luminaires(List<Finding> value) { this.luminaires = value; }

        public List<SampleMetrics> Samples() { return this.samples; }
        public void Samples(List<SampleMetrics> value) { this.samples = value; }

        public LightingResult Energy() { return this.energy; }
        public void Energy(LightingResult value) { this.energy = value; }

        /// <summary>
        /// Glare fails only when it applies to the room, a rating was computed and a positive
        /// limit is set, and the rating is above that limit.
        /// </summary>
        public bool GlareCompliant()
        {
            // With glare included, a rating of 22.4 and a limit of 19, 22.4 > 19 gives false. The
            // same rating with a limit of 0, or no rating at all, gives true.
            return !(this.includeGlare && this.glareRating.HasValue && this.maxGlare > 0 && this.glareRating.Value > this.maxGlare);
        }

        private string roomName;
        private string roomNumber;
        private string activityName;
        private string remarks;
        private string planImagePath;
        private string isometricImagePath;
        private string heatmapPath;
        private string glareNote;
        private double roomArea;
        private double roomHeight;
        private double gridSpacing;
        private double wallMargin;
        private double effectiveFactor;
        private double illuminance;
        private double averageIlluminance;
        private double minimumIlluminance;
        private double maximumIlluminance;
        private double uniformity;
        private double uniformityRatio;
        private double requiredIlluminance;
        private double requiredUniformity;
        private double totalPower;
        private double powerDensity;
        private int luminaireCount;
        private int maxGlare;
        private bool isCompliant;
        private bool includeGlare;
        private double? glareRating;
        private List<Criterion> criteria;
        private List<Finding> luminaires = new List<Finding>();
        private List<SampleMetrics> samples;
        private LightingResult energy;
    }
}
