/*
 * Holds the results of one room at one height as plain stored values. Each value has a getter
 * method and a setter overload of the same name. Nothing is checked or derived, so IsCompliant
 * reflects only what a caller set.
 */
using System.Collections.Generic;
using App.Folders;

namespace Antennas
{
    /// <summary>
    /// The results of one room at one working-plane height.
    /// </summary>
    public class Criterion
    {
        public double Height() { return this.height; }
        public void Height(double value) { this.height = value; }

        public double Illuminance() { return this.illuminance; }
        public void Illuminance(double value) { this.illuminance = value; }

        public double MinimumIlluminance() { return this.minimumIlluminance; }
        public void MinimumIlluminance(double value) { this.minimumIlluminance = value; }

        public double MaximumIlluminance() { return this.maximumIlluminance; }
        public void MaximumIlluminance(double value) { this.maximumIlluminance = value; }

        public double Uniformity() { return this.uniformity; }
        public void Uniformity(double value) { this.uniformity = value; }

        /// <summary>
        /// Stored apart from Uniformity; nothing here relates the two values.
        /// </summary>
        public double UniformityRatio() { return this.uniformityRatio; }
        public void UniformityRatio(double value) { this.uniformityRatio = value; }

        public string DiagramPath() { return this.diagramPath; }
        public void DiagramPath(string value) { this.diagramPath = value; }

        public string HeatmapPath() { return this.heatmapPath; }
        public void HeatmapPath(string value) { this.heatmapPath = value; }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes this criterion. The
        /// list is null until set.
        /// </summary>
        public List<PointPair> MeasurePoints() { return this.measurePoints; }
        public void MeasurePoints(List<PointPair> value) { this.measurePoints = value; }

        public bool IsCompliant() { return this.isCompliant; }
        public void IsCompliant(bool value) { this.isCompliant = value; }

        /// <summary>
        /// Until set, the numbers stay 0, the paths null and IsCompliant false.
        /// </summary>
        private double height;
        private double illuminance;
        private double minimumIlluminance;
        private double maximumIlluminance;
        private double uniformity;
        private double uniformityRatio;
        private string diagramPath;
        private string heatmapPath;
        private List<PointPair> measurePoints;
        private bool isCompliant;
    }
}
