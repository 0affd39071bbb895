/*
 * Carries the results of one lighting calculation: source and project details, room data,
 * luminaire and measure-point lists, illuminance statistics, glare and compliance values. Nothing
 * here computes or checks values; each member only stores what a caller sets.
 */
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

        public double Spacing { get; set; }

        public double AreaLength { get; set; }

        public double AreaWidth { get; set; }

        /// <summary>
        /// Nullable: null means no reference value was supplied, unlike the zero default of the
        /// other doubles.
        /// </summary>
        public double? ReferenceValue { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// From here on, values are get/set method pairs that share one name and differ by
        /// parameter, not properties: read with RoomName(), write with RoomName(value).
        /// Property-based binding or serialization does not see them.
        /// </summary>
        public string RoomName() { return this.roomName; }
        public void RoomName(string value) { this.roomName = value; }

        public string RoomNumber() { return this.roomNumber; }
        public void RoomNumber(string value) { this.roomNumber = value; }

        public double WorkPlaneHeight() { return this.workPlaneHeight; }
        public void WorkPlaneHeight(double value) { this.workPlaneHeight = value; }

        public double RoomArea() { return this.roomArea; }
        public void RoomArea(double value) { this.roomArea = value; }

        /// <summary>
        /// Stored separately from Luminaires; nothing here keeps this count equal to the list's
        /// length.
        /// </summary>
        public int LuminaireCount() { return this.luminaireCount; }
        public void LuminaireCount(int value) { this.luminaireCount = value; }

        public double AverageIlluminance() { return this.averageIlluminance; }
        public void AverageIlluminance(double value) { this.averageIlluminance = value; }

        public double UniformityRatio() { return this.uniformityRatio; }
        public void UniformityRatio(double value) { this.uniformityRatio = value; }

        public double LocalUniformity() { return this.localUniformity; }
        public void LocalUniformity(double value) { this.localUniformity = value; }

        public double TotalPower() { return this.totalPower; }
        public void TotalPower(double value) { this.totalPower = value; }

        /// <summary>
        /// IsCompliant and ComplianceStatus are set independently; the class does not derive one
        /// from the other.
        /// </summary>
        public bool IsCompliant() { return this.isCompliant; }
        public void IsCompliant(bool value) { this.isCompliant = value; }

        public string ComplianceStatus() { return this.complianceStatus; }
        public void ComplianceStatus(string value) { this.complianceStatus = value; }

        /// <summary>
        /// Returns the stored list itself, so a caller adding to it changes this summary; the
        /// setter can replace it with another list or with null.
        /// </summary>
        public List<PointPair> MeasurePoints() { return this.measurePoints; }
        public void MeasurePoints(List<PointPair> value) { this.measurePoints = value; }

        public List<LuminaireInfo> Luminaires() { return this.luminaires; }
        public void Luminaires(List<LuminaireInfo> value) { this.luminaires = value; }

        public double MountingHeight() { return this.mountingHeight; }
        public void MountingHeight(double value) { this.mountingHeight = value; }

        /// <summary>
        /// Null when no glare rating was set.
        /// </summary>
        public double? GlareRating() { return this.glareRating; }
        public void GlareRating(double? value) { this.glareRating = value; }

        public string GlareNote() { return this.glareNote; }
        public void GlareNote(string value) { this.glareNote = value; }

        public List<SampleMetrics> Samples() { return this.samples; }
        public void Samples(List<SampleMetrics> value) { this.samples = value; }

        /// <summary>
        /// Minimum, maximum and AverageIlluminance are not derived from MeasurePoints or Samples
        /// here; whoever fills the summary has to keep them consistent.
        /// </summary>
        public double MinimumIlluminance() { return this.minimumIlluminance; }
        public void MinimumIlluminance(double value) { this.minimumIlluminance = value; }

        public double MaximumIlluminance() { return this.maximumIlluminance; }
        public void MaximumIlluminance(double value) { this.maximumIlluminance = value; }

        /// <summary>
        /// Samples, Luminaires and MeasurePoints are initialised here, so a new summary starts with
        /// three empty lists rather than nulls.
        /// </summary>
        private string roomName;
        private string roomNumber;
        private double workPlaneHeight;
        private double roomArea;
        private int luminaireCount;
        private double averageIlluminance;
        private double uniformityRatio;
        private double localUniformity;
        private double totalPower;
        private bool isCompliant;
        private string complianceStatus;
        private List<PointPair> measurePoints = new List<PointPair>();
        private List<LuminaireInfo> luminaires = new List<LuminaireInfo>();
        private double mountingHeight;
        private double? glareRating;
        private string glareNote;
        private List<SampleMetrics> samples = new List<SampleMetrics>();
        private double minimumIlluminance;
        private double maximumIlluminance;
    }
}
