/*
 * Holds one rectangular patch: its center, normal and in-plane axes, half sizes, area, reflectance
 * and face, plus the emission and radiosity that SolveRadiosity reads and writes.
 * RadiosityCalculator fills the geometry through the setters and copies it into flat arrays for
 * ray casting, and the enum records which face of the box each patch lies on.
 */
using Autodesk.Revit.DB;

namespace App.Folders
{
    public class SurfacePatch
    {
        public XYZ GetPosition() { return this.position; }
        public void SetPosition(XYZ value) { this.position = value; }

        public XYZ GetNormal() { return this.normal; }
        public void SetNormal(XYZ value) { this.normal = value; }

        public XYZ GetUAxis() { return this.uAxis; }
        public void SetUAxis(XYZ value) { this.uAxis = value; }

        public XYZ GetVAxis() { return this.vAxis; }
        public void SetVAxis(XYZ value) { this.vAxis = value; }

        public double GetHalfSizeU() { return this.halfSizeU; }
        public void SetHalfSizeU(double value) { this.halfSizeU = value; }

        public double GetHalfSizeV() { return this.halfSizeV; }
        public void SetHalfSizeV(double value) { this.halfSizeV = value; }

        public double GetArea() { return this.area; }
        public void SetArea(double value) { this.area = value; }

        public double GetReflectance() { return this.reflectance; }
        public void SetReflectance(double value) { this.reflectance = value; }

        public LightingKind GetFace() { return this.face; }
        public void SetFace(LightingKind value) { this.face = value; }

        public double GetEmission() { return this.emission; }
        public void SetEmission(double value) { this.emission = value; }

        public double GetRadiosity() { return this.radiosity; }
        public void SetRadiosity(double value) { this.radiosity = value; }

        /// <summary>
        /// The patch center, in the bounding box's coordinates (feet).
        /// </summary>
        private XYZ position;
        private XYZ normal;
        private XYZ uAxis;
        private XYZ vAxis;
        /// <summary>
        /// Half extents along the U and V axes in feet, used as the bounds of the rectangle hit
        /// test.
        /// </summary>
        private double halfSizeU;
        private double halfSizeV;
        /// <summary>
        /// In square meters, unlike the feet used for position and half sizes.
        /// </summary>
        private double area;
        private double reflectance;
        private LightingKind face;
        /// <summary>
        /// RadiosityCalculator never sets this, so it must be assigned before SolveRadiosity for
        /// any light to enter the system.
        /// </summary>
        private double emission;
        private double radiosity;
    }

    /// <summary>
    /// The face of the room box a patch lies on, as RadiosityCalculator assigns them.
    /// </summary>
    public enum LightingKind
    {
        /// <summary>Floor (minimum Z).</summary>
        EQ,
        /// <summary>Ceiling (maximum Z).</summary>
        Eq,
        /// <summary>Wall at maximum Y.</summary>
        ER,
        /// <summary>Wall at minimum Y.</summary>
        Er,
        /// <summary>Wall at maximum X.</summary>
        ES,
        /// <summary>Wall at minimum X.</summary>
        Es
    }
}
