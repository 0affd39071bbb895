// Stand-in for the Revit API (RevitAPIUI.dll): Revit is a CAD host and is not rebuilt.
// Commands, the documents a command sees, the ribbon and the message dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result
	{
		Succeeded,
		Failed,
		Cancelled,
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	/// <summary>What the host hands to a command.</summary>
	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application)
		{
			Application = application ?? throw new ArgumentNullException(nameof(application));
		}

		public UIApplication Application { get; }
	}

	public class UIApplication
	{
		public UIApplication(UIDocument activeUIDocument)
		{
			ActiveUIDocument = activeUIDocument;
		}

		public UIDocument ActiveUIDocument { get; }
	}

	public class UIDocument
	{
		public UIDocument(Document document)
		{
			Document = document ?? throw new ArgumentNullException(nameof(document));
		}

		public Document Document { get; }

		/// <summary>The document's active view; it must be a non-template view of the document.</summary>
		public View ActiveView
		{
			get => Document.ActiveView;
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (value.Document != Document || Document.GetElement(value.Id) != value) throw new ArgumentException("The view is not in this document.");
				if (value.IsTemplate) throw new ArgumentException("A view template cannot be the active view.");
				Document.ActiveView = value;
			}
		}
	}

	public enum TaskDialogResult
	{
		None,
		Ok,
	}

	public class TaskDialog
	{
		/// <summary>Writes the title and the text to the console.</summary>
		public static TaskDialogResult Show(string title, string mainInstruction)
		{
			Console.WriteLine("[" + title + "] " + mainInstruction);
			return TaskDialogResult.Ok;
		}
	}

	/// <summary>What a host hands to an external application at start and shutdown.</summary>
	public class UIControlledApplication
	{
		private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

		/// <summary>A new panel on the add-ins tab; panel names must be unique.</summary>
		public RibbonPanel CreateRibbonPanel(string panelName)
		{
			if (string.IsNullOrEmpty(panelName)) throw new ArgumentException("A panel needs a name.");
			if (panels.Any(p => p.Name == panelName)) throw new ArgumentException("A panel named " + panelName + " already exists.");
			var panel = new RibbonPanel(panelName);
			panels.Add(panel);
			return panel;
		}

		public List<RibbonPanel> GetRibbonPanels() => new List<RibbonPanel>(panels);
	}

	public class RibbonPanel
	{
		private readonly List<RibbonItem> items = new List<RibbonItem>();

		internal RibbonPanel(string name)
		{
			Name = name;
		}

		public string Name { get; }

		/// <summary>Adds a button; for <see cref="PushButtonData"/> the item returned is a <see cref="PushButton"/>.</summary>
		public RibbonItem AddItem(RibbonItemData itemData)
		{
			if (!(itemData is PushButtonData data)) throw new ArgumentException("Only push buttons are supported.");
			if (items.Any(i => i.Name == data.Name)) throw new ArgumentException("The panel already has an item named " + data.Name + ".");
			var button = new PushButton(data);
			items.Add(button);
			return button;
		}

		public IList<RibbonItem> GetItems() => new List<RibbonItem>(items);
	}

	public abstract class RibbonItemData
	{
		internal RibbonItemData(string name)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("A ribbon item needs a name.");
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// A button that runs the command class <see cref="ClassName"/> (full name) of the assembly at
	/// <see cref="AssemblyName"/> (a path). The images are kept untyped inside so that the class
	/// loads where WPF is absent; only the image properties themselves need PresentationCore.
	/// </summary>
	public class PushButtonData : RibbonItemData
	{
		private object image, largeImage;

		public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
		{
			AssemblyName = assemblyName;
			ClassName = className;
		}

		public string AssemblyName { get; set; }
		public string ClassName { get; set; }

		public ImageSource Image
		{
			get => (ImageSource)image;
			set => image = value;
		}

		public ImageSource LargeImage
		{
			get => (ImageSource)largeImage;
			set => largeImage = value;
		}
	}

	public class RibbonItem
	{
		internal RibbonItem(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public bool Enabled { get; set; } = true;
	}

	/// <summary>A button on a panel; a host creates <see cref="ClassName"/> from <see cref="AssemblyName"/> to run it.</summary>
	public class PushButton : RibbonItem
	{
		internal PushButton(PushButtonData data) : base(data.Name)
		{
			AssemblyName = data.AssemblyName;
			ClassName = data.ClassName;
		}

		public string AssemblyName { get; }
		public string ClassName { get; set; }
	}
}
