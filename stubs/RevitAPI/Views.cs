// Stand-in for the Revit API (RevitAPI.dll): Revit is a CAD host and is not rebuilt.
// Views, view creation and image export. A renderer is not rebuilt: an exported image is a
// blank white picture of the requested size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Analysis;

namespace Autodesk.Revit.DB
{
	public enum ViewType
	{
		FloorPlan,
		ThreeD,
		Section,
	}

	public enum ViewFamily
	{
		FloorPlan,
		ThreeDimensional,
	}

	/// <summary>The type a new view is created from.</summary>
	public class ViewFamilyType : ElementType
	{
		public ViewFamilyType(string name, ViewFamily viewFamily) : base(name)
		{
			ViewFamily = viewFamily;
		}

		public ViewFamily ViewFamily { get; }
	}

	/// <summary>Base of views. Setting a property of a view that is in a document needs a transaction.</summary>
	public class View : Element
	{
		private BoundingBoxXYZ cropBox;
		private bool cropBoxActive, isTemplate;
		private ElementId analysisDisplayStyleId = ElementId.InvalidElementId;

		protected View(string name, ViewType viewType) : base(name)
		{
			ViewType = viewType;
		}

		public ViewType ViewType { get; }

		public bool IsTemplate
		{
			get => isTemplate;
			set { EnsureModifiable(); isTemplate = value; }
		}

		/// <summary>The view scale as 1:Scale.</summary>
		public int Scale { get; } = 100;

		/// <summary>A copy of the crop box (feet), or null when none was set.</summary>
		public BoundingBoxXYZ CropBox
		{
			get => BoundingBoxXYZ.CopyOf(cropBox);
			set { EnsureModifiable(); cropBox = BoundingBoxXYZ.CopyOf(value); }
		}

		public bool CropBoxActive
		{
			get => cropBoxActive;
			set { EnsureModifiable(); cropBoxActive = value; }
		}

		/// <summary>The level of a plan view; null for other views.</summary>
		public Level GenLevel { get; protected set; }

		/// <summary>InvalidElementId or the id of an AnalysisDisplayStyle of the document.</summary>
		public ElementId AnalysisDisplayStyleId
		{
			get => analysisDisplayStyleId;
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (value != ElementId.InvalidElementId && Document != null && !(Document.GetElement(value) is AnalysisDisplayStyle))
				{
					throw new ArgumentException("The id is not an analysis display style of the document.");
				}
				EnsureModifiable();
				analysisDisplayStyleId = value;
			}
		}

		internal ViewFamilyType ViewFamilyType { get; set; }
		internal SpatialFieldManager SpatialFieldManager { get; set; }

		public override ElementId GetTypeId() => ViewFamilyType?.Id ?? ElementId.InvalidElementId;
		public override ElementId LevelId => GenLevel?.Id ?? ElementId.InvalidElementId;

		internal override BuiltInCategory CategoryKind => BuiltInCategory.OST_Views;

		internal override IEnumerable<Element> Dependencies()
		{
			yield return ViewFamilyType;
			yield return GenLevel;
		}

		/// <summary>The view type of a new view: it must be in the document and of the family wanted.</summary>
		internal static ViewFamilyType CheckCreation(Document document, ElementId viewFamilyTypeId, ViewFamily family)
		{
			if (document == null) throw new ArgumentNullException(nameof(document));
			document.EnsureModifiable();
			if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != family)
			{
				throw new ArgumentException("The id is not a view family type of family " + family + ".");
			}
			return type;
		}

		/// <summary><paramref name="first"/> if no view has that name, else the first free name from <paramref name="numbered"/>(1, 2, ...).</summary>
		internal static string FreeName(Document document, string first, Func<int, string> numbered)
		{
			var names = new HashSet<string>(document.Elements.OfType<View>().Select(v => v.Name));
			if (first != null && !names.Contains(first)) return first;
			int n = 1;
			while (names.Contains(numbered(n))) n++;
			return numbered(n);
		}
	}

	public class ViewPlan : View
	{
		public ViewPlan(Level level, string name) : base(name, ViewType.FloorPlan)
		{
			GenLevel = level;
		}

		/// <summary>A new floor plan of the level, named after it (needs a transaction).</summary>
		public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
		{
			ViewFamilyType type = CheckCreation(document, viewFamilyTypeId, ViewFamily.FloorPlan);
			Level level = document.GetElement(levelId) as Level ?? throw new ArgumentException("The id is not a level of the document.");
			var plan = new ViewPlan(level, FreeName(document, level.Name, n => level.Name + " (" + n + ")")) { ViewFamilyType = type };
			document.AddElement(plan);
			return plan;
		}
	}

	public class View3D : View
	{
		private BoundingBoxXYZ sectionBox;
		private bool isSectionBoxActive;

		public View3D(string name) : base(name, ViewType.ThreeD)
		{
		}

		/// <summary>A new isometric 3D view named "3D View n" (needs a transaction).</summary>
		public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
		{
			ViewFamilyType type = CheckCreation(document, viewFamilyTypeId, ViewFamily.ThreeDimensional);
			var view = new View3D(FreeName(document, null, n => "3D View " + n)) { ViewFamilyType = type };
			document.AddElement(view);
			return view;
		}

		public bool IsSectionBoxActive
		{
			get => isSectionBoxActive;
			set { EnsureModifiable(); isSectionBoxActive = value; }
		}

		/// <summary>Stores a copy of the box; IsSectionBoxActive is left as it is.</summary>
		public void SetSectionBox(BoundingBoxXYZ boundingBox)
		{
			if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
			EnsureModifiable();
			sectionBox = boundingBox.Copy();
		}

		/// <summary>A copy of the section box, or null when none was set.</summary>
		public BoundingBoxXYZ GetSectionBox() => BoundingBoxXYZ.CopyOf(sectionBox);
	}

	public class ViewSection : View
	{
		public ViewSection(string name) : base(name, ViewType.Section)
		{
		}
	}

	public enum ZoomFitType
	{
		FitToPage,
	}

	public enum ExportRange
	{
		SetOfViews,
	}

	public enum ImageFileType
	{
		PNG,
	}

	public enum ImageResolution
	{
		DPI_150,
	}

	/// <summary>What <see cref="Document.ExportImage"/> writes and where.</summary>
	public class ImageExportOptions
	{
		private List<ElementId> viewIds = new List<ElementId>();
		private int pixelSize = 512;

		/// <summary>Folder and file-name prefix of the images.</summary>
		public string FilePath { get; set; }

		public ZoomFitType ZoomType { get; set; } = ZoomFitType.FitToPage;

		/// <summary>Width in pixels.</summary>
		public int PixelSize
		{
			get => pixelSize;
			set => pixelSize = value >= 1 ? value : throw new ArgumentOutOfRangeException(nameof(value));
		}

		public ExportRange ExportRange { get; set; }

		public ImageFileType HLRandWFViewsFileType { get; set; }

		public ImageResolution ImageResolution { get; set; }

		/// <summary>The views exported.</summary>
		public void SetViewsAndSheets(IList<ElementId> views)
		{
			viewIds = new List<ElementId>(views ?? throw new ArgumentNullException(nameof(views)));
		}

		public IList<ElementId> GetViewsAndSheets() => new List<ElementId>(viewIds);
	}

	public partial class Document
	{
		/// <summary>
		/// Writes one blank white 150-DPI PNG per view: "FilePath - ViewType - ViewName.png"
		/// (characters not allowed in Windows file names become '-'). The height follows the active
		/// crop box's proportions, square without one. The folder must exist.
		/// </summary>
		public void ExportImage(ImageExportOptions options)
		{
			if (options == null) throw new ArgumentNullException(nameof(options));
			if (string.IsNullOrWhiteSpace(options.FilePath)) throw new ArgumentException("The export has no FilePath.");
			List<View> views = options.GetViewsAndSheets().Select(id => GetElement(id) as View ?? throw new ArgumentException("Id " + id + " is not a view of the document.")).ToList();
			if (views.Count == 0) throw new ArgumentException("No view to export.");
			if (views.Any(v => v.IsTemplate)) throw new ArgumentException("A view template cannot be exported.");

			const string extension = ".png";
			string prefix = options.FilePath.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
				? options.FilePath.Substring(0, options.FilePath.Length - extension.Length)
				: options.FilePath;
			string folder = Path.GetDirectoryName(Path.GetFullPath(prefix));
			if (!Directory.Exists(folder)) throw new DirectoryNotFoundException("The export folder does not exist: " + folder);

			foreach (View view in views)
			{
				string file = prefix + " - " + ViewTypeLabel(view.ViewType) + " - " + SafeFileName(view.Name) + extension;
				double aspect = 1.0;
				BoundingBoxXYZ crop = view.CropBoxActive ? view.CropBox : null;
				if (crop != null && crop.Max.X - crop.Min.X > 0 && crop.Max.Y - crop.Min.Y > 0)
				{
					aspect = (crop.Max.Y - crop.Min.Y) / (crop.Max.X - crop.Min.X);
				}
				WriteBlankImage(file, options.PixelSize, Math.Max(1, (int)Math.Round(options.PixelSize * aspect)));
			}
		}

		private static void WriteBlankImage(string file, int width, int height)
		{
			using (var bitmap = new Bitmap(width, height))
			{
				bitmap.SetResolution(150, 150);
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(System.Drawing.Color.White);
				}
				bitmap.Save(file, ImageFormat.Png);
			}
		}

		private static string ViewTypeLabel(ViewType type)
		{
			switch (type)
			{
				case ViewType.FloorPlan: return "Floor Plan";
				case ViewType.ThreeD: return "3D View";
				default: return "Section";
			}
		}

		private static string SafeFileName(string name)
		{
			char[] chars = (name ?? "").ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if ("\\/:*?\"<>|".IndexOf(chars[i]) >= 0 || chars[i] < ' ') chars[i] = '-';
			}
			return new string(chars);
		}
	}
}
