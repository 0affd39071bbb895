// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
// Geometry values with real vector maths. All lengths are Revit internal units (feet).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
	/// <summary>A point or vector in feet.</summary>
	public class XYZ
	{
		public XYZ(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; }
		public double Y { get; }
		public double Z { get; }

		public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);

		public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;

		public XYZ Multiply(double factor) => new XYZ(X * factor, Y * factor, Z * factor);

		public double GetLength() => Math.Sqrt(DotProduct(this));

		/// <summary>Unit vector of the same direction; the zero vector stays zero.</summary>
		public XYZ Normalize()
		{
			double length = GetLength();
			return length == 0 ? new XYZ(0, 0, 0) : this / length;
		}

		public double DistanceTo(XYZ other) => (this - other).GetLength();

		internal XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
		}
	}

	/// <summary>A 2D parameter point on a face, in feet along the face's axes.</summary>
	public class UV
	{
		public UV(double u, double v)
		{
			U = u;
			V = v;
		}

		public double U { get; }
		public double V { get; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", U, V);
		}
	}

	/// <summary>Affine transform: an origin and three basis vectors.</summary>
	public class Transform
	{
		public Transform()
		{
			Origin = new XYZ(0, 0, 0);
			BasisX = new XYZ(1, 0, 0);
			BasisY = new XYZ(0, 1, 0);
			BasisZ = new XYZ(0, 0, 1);
		}

		public XYZ Origin { get; set; }
		public XYZ BasisX { get; set; }
		public XYZ BasisY { get; set; }
		public XYZ BasisZ { get; set; }

		/// <summary>A new identity transform on each call.</summary>
		public static Transform Identity => new Transform();

		public static Transform CreateTranslation(XYZ vector)
		{
			return new Transform { Origin = vector };
		}

		/// <summary>Rotation by <paramref name="angle"/> radians about the Z axis, then a move to <paramref name="origin"/>.</summary>
		internal static Transform CreateRotationZ(double angle, XYZ origin)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			return new Transform { Origin = origin, BasisX = new XYZ(c, s, 0), BasisY = new XYZ(-s, c, 0) };
		}

		public XYZ OfPoint(XYZ point)
		{
			return Origin + BasisX.Multiply(point.X) + BasisY.Multiply(point.Y) + BasisZ.Multiply(point.Z);
		}

		internal Transform Copy()
		{
			return new Transform { Origin = Origin, BasisX = BasisX, BasisY = BasisY, BasisZ = BasisZ };
		}
	}

	/// <summary>A box given by two corners (feet) in the coordinates of <see cref="Transform"/>.</summary>
	public class BoundingBoxXYZ
	{
		public XYZ Min { get; set; } = new XYZ(0, 0, 0);
		public XYZ Max { get; set; } = new XYZ(0, 0, 0);
		public Transform Transform { get; set; } = new Transform();

		internal BoundingBoxXYZ Copy()
		{
			return new BoundingBoxXYZ { Min = Min, Max = Max, Transform = Transform?.Copy() };
		}

		internal static BoundingBoxXYZ CopyOf(BoundingBoxXYZ box) => box?.Copy();
	}

	/// <summary>An RGB colour of the analysis display settings (nothing reads its parts back).</summary>
	public class Color
	{
		public Color(byte red, byte green, byte blue)
		{
		}
	}

	/// <summary>Result of projecting a point on a face.</summary>
	public class IntersectionResult
	{
		internal IntersectionResult(UV uv, double distance)
		{
			UVPoint = uv;
			Distance = distance;
		}

		public UV UVPoint { get; }
		public double Distance { get; }
	}

	public abstract class Face
	{
		/// <summary>Closest point of the face to <paramref name="point"/>, or null when the point does not project inside the face.</summary>
		public abstract IntersectionResult Project(XYZ point);
	}

	/// <summary>
	/// A rectangle: a corner, two perpendicular edge directions and their lengths. The UV of a point
	/// is its distance in feet from the corner along each edge; the normal is XVector x YVector.
	/// </summary>
	public class PlanarFace : Face
	{
		private const double Tolerance = 1e-9;
		private readonly XYZ xVector, yVector;
		private readonly double width, height;

		internal PlanarFace(XYZ corner, XYZ edgeU, XYZ edgeV)
		{
			Origin = corner;
			width = edgeU.GetLength();
			height = edgeV.GetLength();
			xVector = edgeU.Normalize();
			yVector = edgeV.Normalize();
			FaceNormal = xVector.CrossProduct(yVector).Normalize();
		}

		public XYZ Origin { get; }
		public XYZ FaceNormal { get; }

		public override IntersectionResult Project(XYZ point)
		{
			XYZ offset = point - Origin;
			double u = offset.DotProduct(xVector), v = offset.DotProduct(yVector);
			if (u < -Tolerance || u > width + Tolerance || v < -Tolerance || v > height + Tolerance)
			{
				return null;
			}
			return new IntersectionResult(new UV(u, v), Math.Abs(offset.DotProduct(FaceNormal)));
		}
	}

	/// <summary>The faces of a solid, enumerable without a generic type as in Revit.</summary>
	public class FaceArray : IEnumerable
	{
		private readonly List<Face> faces;

		internal FaceArray(IEnumerable<Face> faces)
		{
			this.faces = new List<Face>(faces);
		}

		public IEnumerator GetEnumerator() => faces.GetEnumerator();
	}

	/// <summary>An axis-aligned box solid with six outward-facing planar faces.</summary>
	public class Solid
	{
		private readonly XYZ min, max;

		internal Solid(XYZ min, XYZ max)
		{
			this.min = min;
			this.max = max;
			double dx = max.X - min.X, dy = max.Y - min.Y, dz = max.Z - min.Z;
			XYZ u = new XYZ(dx, 0, 0), v = new XYZ(0, dy, 0), w = new XYZ(0, 0, dz);
			Faces = new FaceArray(new Face[]
			{
				new PlanarFace(min, v, u),                                  // floor, normal -Z
				new PlanarFace(new XYZ(min.X, min.Y, max.Z), u, v),         // ceiling, normal +Z
				new PlanarFace(min, u, w),                                  // wall at min Y, normal -Y
				new PlanarFace(new XYZ(min.X, max.Y, min.Z), w, u),         // wall at max Y, normal +Y
				new PlanarFace(min, w, v),                                  // wall at min X, normal -X
				new PlanarFace(new XYZ(max.X, min.Y, min.Z), v, w),         // wall at max X, normal +X
			});
		}

		public FaceArray Faces { get; }

		/// <summary>As in Revit, the box is given about the solid's centre; its Transform places it in the model.</summary>
		public BoundingBoxXYZ GetBoundingBox()
		{
			XYZ centre = (min + max) / 2;
			return new BoundingBoxXYZ { Min = min - centre, Max = max - centre, Transform = Transform.CreateTranslation(centre) };
		}
	}
}
