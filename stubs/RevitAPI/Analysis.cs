// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
// Analysis visualisation: these classes store what they are given, so that a test can read back
// the primitives, values, schemas and display style (the read-back members are the stand-in's own).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
	public abstract class FieldDomainPoints
	{
		internal abstract int Count { get; }
	}

	public class FieldDomainPointsByUV : FieldDomainPoints
	{
		public FieldDomainPointsByUV(IList<UV> points)
		{
			Points = new List<UV>(points ?? throw new ArgumentNullException(nameof(points)));
		}

		public IReadOnlyList<UV> Points { get; }

		internal override int Count => Points.Count;
	}

	/// <summary>The measurement values at one domain point.</summary>
	public class ValueAtPoint
	{
		public ValueAtPoint(IList<double> values)
		{
			Values = new List<double>(values ?? throw new ArgumentNullException(nameof(values)));
		}

		public IReadOnlyList<double> Values { get; }
	}

	/// <summary>One <see cref="ValueAtPoint"/> per domain point, in the same order.</summary>
	public class FieldValues
	{
		public FieldValues(IList<ValueAtPoint> values)
		{
			Values = new List<ValueAtPoint>(values ?? throw new ArgumentNullException(nameof(values)));
		}

		public IReadOnlyList<ValueAtPoint> Values { get; }
	}

	public class AnalysisResultSchema
	{
		/// <summary>
		/// The description is dropped here, while Revit keeps it on the schema as its Description.
		/// </summary>
		public AnalysisResultSchema(string name, string description)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("A result schema needs a name.");
			Name = name;
		}

		public string Name { get; }

		/// <summary>
		/// This stub only checks the arguments and keeps nothing, while Revit stores the unit names
		/// and multipliers on the schema.
		/// </summary>
		public void SetUnits(IList<string> names, IList<double> multipliers)
		{
			if (names == null || multipliers == null) throw new ArgumentNullException(names == null ? nameof(names) : nameof(multipliers));
			if (names.Count == 0 || names.Count != multipliers.Count) throw new ArgumentException("Unit names and multipliers must be non-empty and of the same count.");
		}
	}

	/// <summary>A face added to a manager, with the domain points and values of its last update.</summary>
	public class SpatialFieldPrimitive
	{
		internal SpatialFieldPrimitive(int id, Face face, Transform transform)
		{
			Id = id;
			Face = face;
			Transform = transform;
		}

		public int Id { get; }
		public Face Face { get; }
		public Transform Transform { get; }
		public FieldDomainPoints Points { get; internal set; }
		public FieldValues Values { get; internal set; }
	}

	/// <summary>The analysis results shown in one view (at most one manager per view).</summary>
	public class SpatialFieldManager
	{
		private readonly List<AnalysisResultSchema> results = new List<AnalysisResultSchema>();
		private readonly List<SpatialFieldPrimitive> primitives = new List<SpatialFieldPrimitive>();
		private int nextPrimitiveId;

		private SpatialFieldManager(int numberOfMeasurements)
		{
			NumberOfMeasurements = numberOfMeasurements;
		}

		/// <summary>The view's manager, or null.</summary>
		public static SpatialFieldManager GetSpatialFieldManager(View view)
		{
			if (view == null) throw new ArgumentNullException(nameof(view));
			return view.SpatialFieldManager;
		}

		/// <summary>A new manager for a view that has none (needs a transaction when the view is in a document).</summary>
		public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
		{
			if (view == null) throw new ArgumentNullException(nameof(view));
			if (numberOfMeasurements < 1) throw new ArgumentOutOfRangeException(nameof(numberOfMeasurements));
			if (view.SpatialFieldManager != null) throw new ArgumentException("The view already has a spatial field manager.");
			view.EnsureModifiable();
			return view.SpatialFieldManager = new SpatialFieldManager(numberOfMeasurements);
		}

		public int NumberOfMeasurements { get; }
		public bool LegendShowConfigurationName { get; set; }
		public bool LegendShowDescription { get; set; }
		public ElementId LegendTextTypeId { get; set; } = ElementId.InvalidElementId;

		/// <summary>The primitives added since the last <see cref="Clear"/>.</summary>
		public IReadOnlyList<SpatialFieldPrimitive> Primitives => primitives;

		/// <summary>
		/// The count is checked and the names are dropped in this stub, while Revit keeps the
		/// measurement names on the manager.
		/// </summary>
		public void SetMeasurementNames(IList<string> names)
		{
			if (names == null) throw new ArgumentNullException(nameof(names));
			if (names.Count != NumberOfMeasurements) throw new ArgumentException("One name per measurement is needed.");
		}

		/// <summary>Registers a schema under a new index; schema names must be unique.</summary>
		public int RegisterResult(AnalysisResultSchema schema)
		{
			if (schema == null) throw new ArgumentNullException(nameof(schema));
			if (results.Any(r => r.Name == schema.Name)) throw new ArgumentException("A result schema named " + schema.Name + " is already registered.");
			results.Add(schema);
			return results.Count - 1;
		}

		public IList<int> GetRegisteredResults() => Enumerable.Range(0, results.Count).ToList();

		public AnalysisResultSchema GetResultSchema(int resultIndex)
		{
			if (resultIndex < 0 || resultIndex >= results.Count) throw new ArgumentException("No result registered at index " + resultIndex + ".");
			return results[resultIndex];
		}

		public int AddSpatialFieldPrimitive(Face face, Transform transform)
		{
			if (face == null) throw new ArgumentNullException(nameof(face));
			var primitive = new SpatialFieldPrimitive(nextPrimitiveId++, face, transform?.Copy() ?? new Transform());
			primitives.Add(primitive);
			return primitive.Id;
		}

		/// <summary>Stores the points and values of a primitive for a registered result.</summary>
		public void UpdateSpatialFieldPrimitive(int primitiveId, FieldDomainPoints points, FieldValues values, int resultIndex)
		{
			SpatialFieldPrimitive primitive = primitives.FirstOrDefault(p => p.Id == primitiveId) ?? throw new ArgumentException("No primitive with id " + primitiveId + ".");
			if (points == null) throw new ArgumentNullException(nameof(points));
			if (values == null) throw new ArgumentNullException(nameof(values));
			GetResultSchema(resultIndex);
			if (points.Count != values.Values.Count) throw new ArgumentException("The number of points and of values differ.");
			if (values.Values.Any(v => v.Values.Count != NumberOfMeasurements)) throw new ArgumentException("Each point needs " + NumberOfMeasurements + " value(s).");
			primitive.Points = points;
			primitive.Values = values;
		}

		/// <summary>Removes all primitives; registered results stay.</summary>
		public void Clear()
		{
			primitives.Clear();
		}
	}

	public enum AnalysisDisplayStyleColorSettingsType
	{
		GradientColor,
		SolidColorRanges,
	}

	public class AnalysisDisplayColoredSurfaceSettings
	{
		public bool ShowGridLines { get; set; }
	}

	public class AnalysisDisplayColorEntry
	{
		public AnalysisDisplayColorEntry(Color color, double value)
		{
			Color = color ?? throw new ArgumentNullException(nameof(color));
			Value = value;
		}

		public Color Color { get; }
		public double Value { get; }
	}

	public class AnalysisDisplayColorSettings
	{
		private List<AnalysisDisplayColorEntry> intermediateColors = new List<AnalysisDisplayColorEntry>();

		public AnalysisDisplayStyleColorSettingsType ColorSettingsType { get; set; } = AnalysisDisplayStyleColorSettingsType.GradientColor;
		public Color MinColor { get; set; }
		public Color MaxColor { get; set; }

		public void SetIntermediateColors(IList<AnalysisDisplayColorEntry> entries)
		{
			intermediateColors = new List<AnalysisDisplayColorEntry>(entries ?? throw new ArgumentNullException(nameof(entries)));
		}

		public IList<AnalysisDisplayColorEntry> GetIntermediateColors() => new List<AnalysisDisplayColorEntry>(intermediateColors);
	}

	public class AnalysisDisplayLegendSettings
	{
		public ElementId TextTypeId { get; set; } = ElementId.InvalidElementId;
		public ElementId HeadingTextTypeId { get; set; } = ElementId.InvalidElementId;
		public bool ShowLegend { get; set; }
		public int NumberOfSteps { get; set; }
		public bool ShowDataDescription { get; set; }
		public bool ShowDataName { get; set; }
		public double Rounding { get; set; }
	}

	/// <summary>A named display style element holding the colour and legend settings it was given.</summary>
	public class AnalysisDisplayStyle : Element
	{
		private AnalysisDisplayColorSettings colorSettings;
		private AnalysisDisplayLegendSettings legendSettings;

		private AnalysisDisplayStyle(string name) : base(name)
		{
		}

		/// <summary>Adds a style to the document (needs a transaction); the name must be new.</summary>
		public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name,
			AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings, AnalysisDisplayColorSettings colorSettings,
			AnalysisDisplayLegendSettings legendSettings)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));
			document.EnsureModifiable();
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("A display style needs a name.");
			if (document.Elements.OfType<AnalysisDisplayStyle>().Any(s => s.Name == name)) throw new ArgumentException("A display style named " + name + " already exists.");
			// The coloured-surface settings are checked but not stored on the new style in this
			// stub, while Revit keeps them with the style.
			if (coloredSurfaceSettings == null) throw new ArgumentNullException(nameof(coloredSurfaceSettings));
			var style = new AnalysisDisplayStyle(name)
			{
				colorSettings = colorSettings ?? throw new ArgumentNullException(nameof(colorSettings)),
				legendSettings = legendSettings ?? throw new ArgumentNullException(nameof(legendSettings)),
			};
			document.AddElement(style);
			return style;
		}

		public AnalysisDisplayColorSettings GetColorSettings() => colorSettings;
		public AnalysisDisplayLegendSettings GetLegendSettings() => legendSettings;

		/// <summary>
		/// This stub checks the argument and modifiability and then discards the settings, while
		/// Revit replaces the style's coloured-surface settings.
		/// </summary>
		public void SetColoredSurfaceSettings(AnalysisDisplayColoredSurfaceSettings settings)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			EnsureModifiable();
		}

		public void SetColorSettings(AnalysisDisplayColorSettings settings)
		{
			EnsureModifiable();
			colorSettings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		public void SetLegendSettings(AnalysisDisplayLegendSettings settings)
		{
			EnsureModifiable();
			legendSettings = settings ?? throw new ArgumentNullException(nameof(settings));
		}
	}
}
