/*
 * Lets the user choose, for each room, a floor plan and a 3D view from the document's non-template
 * views, or leave either on Automatic. The constructor builds one RoomRow per room, pre-selects
 * earlier choices, and then lays the rows out in a grid. OnOk reads the combos back into a new
 * dictionary keyed by room id, which Results returns. Until OK is pressed, Results gives an empty
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Antennas;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Grid = System.Windows.Controls.Grid;
using Orientation = System.Windows.Controls.Orientation;

namespace RevitLightingPlugin.UI
{
	/// <summary>
	/// The views chosen for one room's images. A null id means automatic: the exporter makes a
	/// temporary view.
	/// </summary>
	public class RoomViewSelection
	{
		private ElementId planId;
		private ElementId viewId;

		/// <summary>
		/// The getter and the setter are overloads of one name: with no argument it reads the id,
		/// and with one argument it replaces the id.
		/// </summary>
		public ElementId PlanId()
		{
			return planId;
		}

		public void PlanId(ElementId value)
		{
			planId = value;
		}

		public ElementId ViewId()
		{
			return viewId;
		}

		public void ViewId(ElementId value)
		{
			viewId = value;
		}
	}

	/// <summary>
	/// Third dialog of a calculation: per room, the plan view and the 3D view to export, each
	/// with "Automatic" first.
	/// </summary>
	public class RoomSettingsWindow : Window
	{
		/// <summary>One combo entry: a view, or automatic with a null id.</summary>
		private sealed class ViewChoice
		{
			/// <summary>
			/// Null for the Automatic entry, otherwise the view's id. OnOk copies this value into
			/// the selection unchanged.
			/// </summary>
			public ElementId Id;
			public string Label;

			/// <summary>
			/// The combo shows each entry through ToString, so this label is the text the user
			/// sees.
			/// </summary>
			public override string ToString()
			{
				return Label;
			}
		}

		private sealed class RoomRow
		{
			public Room Room;
			public ComboBox Plan;
			public ComboBox ThreeD;
		}

		/// <summary>
		/// Holds the rows in the order of the rooms passed in. Each row owns the two combos that
		/// are also placed in the grid, so OnOk reads the choices straight from the controls.
		/// </summary>
		private readonly List<RoomRow> rows = new List<RoomRow>();
		/// <summary>
		/// Starts empty, so Results gives an empty dictionary rather than null when the dialog is
		/// cancelled. OnOk replaces it as a whole.
		/// </summary>
		private Dictionary<ElementId, RoomViewSelection> results = new Dictionary<ElementId, RoomViewSelection>();

		/// <summary>
		/// previous (may be null) pre-selects the views chosen last time; a view that no longer
		/// exists falls back to automatic.
		/// </summary>
		public RoomSettingsWindow(Document document, List<Room> rooms, Dictionary<ElementId, RoomViewSelection> previous)
		{
			// Sorting by name once here gives both filtered lists, and therefore both combos,
			// alphabetical order after the Automatic entry.
			List<View> views = new FilteredElementCollector(document)
				.OfClass(typeof(View))
				.Cast<View>()
				.Where(v => !v.IsTemplate)
				.OrderBy(v => v.Name)
				.ToList();
			// Only FloorPlan and ThreeD view types are offered. Ceiling plans, sections and other
			// views never appear in the combos.
			List<View> plans = views.Where(v => v.ViewType == ViewType.FloorPlan).ToList();
			List<View> threeDViews = views.Where(v => v.ViewType == ViewType.ThreeD).ToList();

			// A null room list gives a table with only the header row, and Results ends up empty
			// after OK.
			foreach (Room room in rooms ?? new List<Room>())
			{
				RoomViewSelection before = null;
				if (previous != null)
				{
					// TryGetValue leaves before null when the room has no earlier entry, so both
					// of that room's combos start on Automatic.
					previous.TryGetValue(room.Id, out before);
				}
				rows.Add(new RoomRow
				{
					Room = room,
					Plan = CreateCombo(plans, before?.PlanId()),
					ThreeD = CreateCombo(threeDViews, before?.ViewId())
				});
			}
			BuildLayout(document);
		}

		/// <summary>Room id -> chosen views, one entry per room, filled on OK.</summary>
		public Dictionary<ElementId, RoomViewSelection> Results()
		{
			return results;
		}

		private static ComboBox CreateCombo(IEnumerable<View> views, ElementId selectedId)
		{
			ComboBox combo = new ComboBox { Height = 26, Margin = new Thickness(4), VerticalContentAlignment = VerticalAlignment.Center };
			ThemeHelper.StyleComboBox(combo);
			// Automatic is always item 0, which is the default selection below.
			combo.Items.Add(new ViewChoice { Id = null, Label = "Automatic" });
			foreach (View view in views)
			{
				combo.Items.Add(new ViewChoice { Id = view.Id, Label = view.Name });
			}
			combo.SelectedIndex = 0;
			if (selectedId != null)
			{
				// Matches by ElementId equality. If the earlier id is not among the listed views
				// (deleted, or no longer of this view type), match is null and Automatic stays
				// selected.
				ViewChoice match = combo.Items.Cast<ViewChoice>().FirstOrDefault(c => object.Equals(c.Id, selectedId));
				if (match != null)
				{
					combo.SelectedItem = match;
				}
			}
			return combo;
		}

		private void BuildLayout(Document document)
		{
			// The fixed 260-wide first column holds the room names, and the two star columns split
			// the remaining width equally.
			Grid table = new Grid { Margin = new Thickness(15, 10, 15, 0) };
			ThemeHelper.ApplyTextForeground(table);
			table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
			table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			AddCell(table, ThemeHelper.CreateLabel("Room", true), 0, 0);
			AddCell(table, ThemeHelper.CreateLabel("Plan view", true), 0, 1);
			AddCell(table, ThemeHelper.CreateLabel("3D view", true), 0, 2);
			// Grid row i + 1 holds room i, because row 0 holds the headers.
			for (int i = 0; i < rows.Count; i++)
			{
				table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// Number and name are joined by a space, for example "101 Office"; text longer
				// than the column ends in an ellipsis.
				TextBlock name = new TextBlock { Text = rows[i].Room.Number + " " + rows[i].Room.Name, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
				AddCell(table, name, i + 1, 0);
				AddCell(table, rows[i].Plan, i + 1, 1);
				AddCell(table, rows[i].ThreeD, i + 1, 2);
			}
			ThemeHelper.LayOutDialog(this, 900, 600, "Views per room", document.Title, table, ThemeHelper.CreateOkCancelRow(OnOk));
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			// Builds a new dictionary and assigns it only at the end. If the same room appears
			// twice in the list, the later row overwrites the earlier one.
			Dictionary<ElementId, RoomViewSelection> chosen = new Dictionary<ElementId, RoomViewSelection>();
			foreach (RoomRow row in rows)
			{
				RoomViewSelection selection = new RoomViewSelection();
				// A combo with nothing selected yields null here, which reads the same as
				// Automatic.
				selection.PlanId((row.Plan.SelectedItem as ViewChoice)?.Id);
				selection.ViewId((row.ThreeD.SelectedItem as ViewChoice)?.Id);
				chosen[row.Room.Id] = selection;
			}
			results = chosen;
			// Setting DialogResult closes the window, and ShowDialog returns true.
			DialogResult = true;
		}

		private static void AddCell(Grid grid, UIElement element, int row, int column)
		{
			Grid.SetRow(element, row);
			Grid.SetColumn(element, column);
			grid.Children.Add(element);
		}
	}
}
