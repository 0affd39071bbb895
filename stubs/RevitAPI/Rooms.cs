// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
// Rooms as axis-aligned boxes in feet, and their geometry as a box solid.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
	/// <summary>Base of rooms: a number, an area and a level.</summary>
	public class SpatialElement : Element
	{
		protected SpatialElement(string name, string number, Level level) : base(name)
		{
			Number = number;
			Level = level;
		}

		public string Number { get; }

		public Level Level { get; }

		public override ElementId LevelId => Level?.Id ?? ElementId.InvalidElementId;

		/// <summary>Floor area in square feet; 0 for an unplaced room.</summary>
		public virtual double Area => 0.0;

		internal override IEnumerable<Element> Dependencies()
		{
			yield return Level;
		}
	}

	public class SpatialElementBoundaryOptions
	{
	}

	public class SpatialElementGeometryResults
	{
		private readonly Solid solid;

		internal SpatialElementGeometryResults(Solid solid)
		{
			this.solid = solid;
		}

		public Solid GetGeometry() => solid;
	}

	/// <summary>Gives the solid of a spatial element: the box of its bounding box.</summary>
	public class SpatialElementGeometryCalculator
	{
		private readonly Document document;

		public SpatialElementGeometryCalculator(Document document, SpatialElementBoundaryOptions options)
		{
			this.document = document ?? throw new ArgumentNullException(nameof(document));
		}

		public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
		{
			if (spatialElement == null) throw new ArgumentNullException(nameof(spatialElement));
			if (spatialElement.Document != document) throw new ArgumentException("The element is not in this document.");
			BoundingBoxXYZ box = spatialElement.get_BoundingBox(null) ?? throw new InvalidOperationException("The room is not placed or not enclosed.");
			return new SpatialElementGeometryResults(new Solid(box.Min, box.Max));
		}
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	/// <summary>
	/// A room: an axis-aligned box in feet (Min.Z is the floor), or no box for an unplaced room.
	/// It has a ROOM_AREA parameter (square feet) and a location point at the centre of
	/// its floor.
	/// </summary>
	public class Room : SpatialElement
	{
		public Room(Level level, string name, string number, BoundingBoxXYZ box) : base(name, number, level)
		{
			if (box != null)
			{
				Box = new BoundingBoxXYZ { Min = box.Min, Max = box.Max };
				Location = new LocationPoint(new XYZ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, box.Min.Z));
			}
			AddParameter(new Parameter(BuiltInParameter.ROOM_AREA, Area));
		}

		public override double Area => Box == null ? 0.0 : (Box.Max.X - Box.Min.X) * (Box.Max.Y - Box.Min.Y);

		/// <summary>True when the point lies in the room's box, faces included.</summary>
		public bool IsPointInRoom(XYZ point)
		{
			if (point == null) throw new ArgumentNullException(nameof(point));
			return Box != null
				&& point.X >= Box.Min.X && point.X <= Box.Max.X
				&& point.Y >= Box.Min.Y && point.Y <= Box.Max.Y
				&& point.Z >= Box.Min.Z && point.Z <= Box.Max.Z;
		}

		internal override BuiltInCategory CategoryKind => BuiltInCategory.OST_Rooms;
	}
}
