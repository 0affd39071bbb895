// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
// Elements, their parameters, types, families and levels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_LightingFixtures,
		OST_Rooms,
		OST_Levels,
		OST_Views,
	}

	public enum BuiltInParameter
	{
		INVALID = -1,
		ROOM_AREA,
		FBX_LIGHT_PHOTOMETRIC_FILE,
		TEXT_SIZE,
		TEXT_WIDTH_SCALE,
		TEXT_FONT,
	}

	public enum StorageType
	{
		None,
		Integer,
		Double,
		String,
		ElementId,
	}

	/// <summary>
	/// Base of everything a document holds. Model building: create a concrete element, give it
	/// parameters with <see cref="AddParameter"/>, then <c>Document.AddElement</c>. Once the
	/// element is in a document, changing it needs a started transaction.
	/// </summary>
	public class Element
	{
		private List<Parameter> parameters = new List<Parameter>();
		private string name;

		/// <summary>The element's box in world feet; null when it has none.</summary>
		protected BoundingBoxXYZ Box;

		protected Element(string name)
		{
			this.name = name;
		}

		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

		/// <summary>The document the element was added to, or null.</summary>
		public Document Document { get; internal set; }

		public string Name => name;

		public Location Location { get; protected set; }

		public virtual ElementId LevelId => ElementId.InvalidElementId;

		public ParameterSet Parameters => new ParameterSet(parameters);

		/// <summary>The built-in parameter, or null when the element does not have it.</summary>
		public Parameter get_Parameter(BuiltInParameter parameterId)
		{
			return parameterId == BuiltInParameter.INVALID ? null : parameters.FirstOrDefault(p => p.BuiltInId == parameterId);
		}

		/// <summary>The first parameter with this definition name, or null.</summary>
		public Parameter LookupParameter(string name)
		{
			return parameters.FirstOrDefault(p => p.Definition.Name == name);
		}

		/// <summary>A copy of the element's box (the view is not used), or null.</summary>
		public BoundingBoxXYZ get_BoundingBox(View view)
		{
			return BoundingBoxXYZ.CopyOf(Box);
		}

		public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

		/// <summary>Model building: attaches a parameter (names must be unique per element) and returns it.</summary>
		public Parameter AddParameter(Parameter parameter)
		{
			if (parameter == null) throw new ArgumentNullException(nameof(parameter));
			if (parameter.Owner != null) throw new ArgumentException("The parameter already belongs to an element.");
			if (LookupParameter(parameter.Definition.Name) != null) throw new ArgumentException("The element already has a parameter named " + parameter.Definition.Name + ".");
			parameter.Owner = this;
			parameters.Add(parameter);
			return parameter;
		}

		internal virtual BuiltInCategory CategoryKind => BuiltInCategory.INVALID;

		/// <summary>Elements this one refers to: added with it, and deleting them deletes it.</summary>
		internal virtual IEnumerable<Element> Dependencies()
		{
			yield break;
		}

		internal void EnsureModifiable()
		{
			Document?.EnsureModifiable();
		}

		/// <summary>A copy outside any document, with copies of the parameters.</summary>
		internal Element CopyDetached(string newName)
		{
			Element copy = (Element)MemberwiseClone();
			copy.Id = ElementId.InvalidElementId;
			copy.Document = null;
			copy.name = newName;
			copy.Box = BoundingBoxXYZ.CopyOf(Box);
			copy.parameters = new List<Parameter>();
			foreach (Parameter parameter in parameters) copy.AddParameter(parameter.Copy());
			return copy;
		}
	}

	public class Location
	{
		internal Location()
		{
		}
	}

	public class LocationPoint : Location
	{
		internal LocationPoint(XYZ point)
		{
			Point = point;
		}

		public XYZ Point { get; }
	}

	public class Definition
	{
		internal Definition(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// A named value of one storage type. Built-in parameters are named after their
	/// <see cref="BuiltInParameter"/> value. The As* readers give 0 (or null for text) when the
	/// storage type differs or no value is set.
	/// </summary>
	public class Parameter
	{
		private object value;

		public Parameter(string name, double value) : this(name, BuiltInParameter.INVALID, StorageType.Double, value)
		{
		}

		public Parameter(string name, string value) : this(name, BuiltInParameter.INVALID, StorageType.String, value)
		{
		}

		public Parameter(BuiltInParameter parameterId, double value) : this(parameterId.ToString(), parameterId, StorageType.Double, value)
		{
		}

		public Parameter(BuiltInParameter parameterId, string value) : this(parameterId.ToString(), parameterId, StorageType.String, value)
		{
		}

		private Parameter(string name, BuiltInParameter parameterId, StorageType storageType, object value)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("A parameter needs a name.");
			Definition = new Definition(name);
			BuiltInId = parameterId;
			StorageType = storageType;
			this.value = value;
		}

		public Definition Definition { get; }
		public StorageType StorageType { get; }
		public bool HasValue => value != null;

		internal BuiltInParameter BuiltInId { get; }
		internal Element Owner { get; set; }

		public double AsDouble() => StorageType == StorageType.Double && value != null ? (double)value : 0.0;
		public int AsInteger() => StorageType == StorageType.Integer && value != null ? (int)value : 0;
		public string AsString() => StorageType == StorageType.String ? (string)value : null;

		public bool Set(double value) => Store(StorageType.Double, value);
		public bool Set(string value) => Store(StorageType.String, value);

		private bool Store(StorageType type, object newValue)
		{
			if (type != StorageType) throw new InvalidOperationException("Parameter " + Definition.Name + " stores " + StorageType + ", not " + type + ".");
			Owner?.EnsureModifiable();
			value = newValue;
			return true;
		}

		internal Parameter Copy()
		{
			return new Parameter(Definition.Name, BuiltInId, StorageType, value);
		}
	}

	/// <summary>The parameters of an element, enumerated as <c>foreach (Parameter p in set)</c>.</summary>
	public class ParameterSet : IEnumerable
	{
		private readonly List<Parameter> items;

		internal ParameterSet(IEnumerable<Parameter> parameters)
		{
			items = new List<Parameter>(parameters);
		}

		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	/// <summary>Base of the type elements (family symbols, text types, view family types).</summary>
	public class ElementType : Element
	{
		protected ElementType(string name) : base(name)
		{
		}

		/// <summary>A copy of this type under a new name, added to the same document (needs a transaction).</summary>
		public ElementType Duplicate(string name)
		{
			if (Document == null) throw new InvalidOperationException("Only a type that belongs to a document can be duplicated.");
			Document.EnsureModifiable();
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("The new type needs a name.");
			if (Document.Elements.Any(e => e.GetType() == GetType() && e.Name == name)) throw new ArgumentException("A type named " + name + " already exists.");
			ElementType copy = (ElementType)CopyDetached(name);
			Document.AddElement(copy);
			return copy;
		}
	}

	/// <summary>A text style; it starts with TEXT_SIZE (feet), TEXT_WIDTH_SCALE and TEXT_FONT.</summary>
	public class TextNoteType : ElementType
	{
		public TextNoteType(string name, double textSizeFeet = 2.5 / 304.8, string font = "Arial") : base(name)
		{
			AddParameter(new Parameter(BuiltInParameter.TEXT_SIZE, textSizeFeet));
			AddParameter(new Parameter(BuiltInParameter.TEXT_WIDTH_SCALE, 1.0));
			AddParameter(new Parameter(BuiltInParameter.TEXT_FONT, font));
		}
	}

	/// <summary>A loadable family; its category is the category of its symbols and instances.</summary>
	public class Family : Element
	{
		public Family(string name, BuiltInCategory category) : base(name)
		{
			FamilyCategoryKind = category;
		}

		internal BuiltInCategory FamilyCategoryKind { get; }
	}

	/// <summary>A type of a family (what a family instance is placed from).</summary>
	public class FamilySymbol : ElementType
	{
		public FamilySymbol(Family family, string name) : base(name)
		{
			Family = family ?? throw new ArgumentNullException(nameof(family));
		}

		public Family Family { get; }

		internal override BuiltInCategory CategoryKind => Family.FamilyCategoryKind;

		internal override IEnumerable<Element> Dependencies()
		{
			yield return Family;
		}
	}

	/// <summary>
	/// A placed family: a point location (may be null), a world box (may be null) and a rotation
	/// about Z in radians. Its name is its symbol's name.
	/// </summary>
	public class FamilyInstance : Element
	{
		private readonly double rotation;

		public FamilyInstance(FamilySymbol symbol, XYZ point, BoundingBoxXYZ boundingBox = null, double rotation = 0.0)
			: base((symbol ?? throw new ArgumentNullException(nameof(symbol))).Name)
		{
			Symbol = symbol;
			Location = point == null ? null : new LocationPoint(point);
			Box = BoundingBoxXYZ.CopyOf(boundingBox);
			this.rotation = rotation;
		}

		public FamilySymbol Symbol { get; }

		/// <summary>The room the instance belongs to; null unless the model sets it.</summary>
		public Room Room { get; set; }

		/// <summary>Rotation about Z, origin at the location point (or the world origin).</summary>
		public Transform GetTransform()
		{
			return Transform.CreateRotationZ(rotation, (Location as LocationPoint)?.Point ?? new XYZ(0, 0, 0));
		}

		public override ElementId GetTypeId() => Symbol.Id;

		internal override BuiltInCategory CategoryKind => Symbol.CategoryKind;

		internal override IEnumerable<Element> Dependencies()
		{
			yield return Symbol;
		}
	}

	public class Level : Element
	{
		public Level(string name, double elevation) : base(name)
		{
			Elevation = elevation;
		}

		/// <summary>Height of the level in feet.</summary>
		public double Elevation { get; }

		internal override BuiltInCategory CategoryKind => BuiltInCategory.OST_Levels;
	}
}
