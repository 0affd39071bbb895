/*
 * Edits a copy of the lighting calculation settings together with a drawing scale. The constructor
 * fills one control per setting using invariant-culture text, and the radiosity check box switches
 * the patch-size box on and off. OnOk parses and range-checks every field through Read and Parse,
 * collects every problem, and shows them in one warning. It writes the copy and the scale only
 * when nothing failed. Afterwards, GetResult and GetScale return the edited values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Antennas;
using Autodesk.Revit.DB;
using Grid = System.Windows.Controls.Grid;
using Orientation = System.Windows.Controls.Orientation;

namespace RevitLightingPlugin.UI
{
	/// <summary>
	/// Second dialog of a calculation: the calculation settings and the scale. It edits a copy,
	/// so the settings passed in stay as they were when the dialog is cancelled.
	/// </summary>
	public class SettingsDialog : Window
	{
		/// <summary>
		/// The copy this dialog edits. OnOk writes to it only after every field has passed, so
		/// after a cancel it still holds the incoming values.
		/// </summary>
		private readonly LightingCalculator result;
		/// <summary>
		/// Falls back to 1.0 when no scale is given, and OnOk replaces it only on success.
		/// </summary>
		private double scale;

		private readonly TextBox spacingBox;
		private readonly TextBox heightsBox;
		private readonly TextBox wallMarginBox;
		private readonly TextBox factorBox;
		private readonly CheckBox radiosityBox;
		private readonly TextBox patchBox;
		private readonly TextBox ceilingBox;
		private readonly TextBox wallsBox;
		private readonly TextBox floorBox;
		private readonly ComboBox controlBox;
		private readonly CheckBox emergencyBox;
		private readonly TextBox scaleBox;

		public SettingsDialog(Document document, LightingCalculator settings, double? scale)
		{
			// WithMaintenanceFactor with the same factor is a plain copy; OnOk gives the copy its own
			// WorkPlaneHeights list, so the original list is never changed.
			result = settings != null ? settings.WithMaintenanceFactor(settings.MaintenanceFactor) : new LightingCalculator();
			this.scale = scale ?? 1.0;

			spacingBox = CreateTextBox(Format(result.GridSpacing));
			// Heights are shown joined by "; ", for example [0.8, 0] becomes "0.8; 0", which is
			// the format OnOk splits again.
			heightsBox = CreateTextBox(string.Join("; ", (result.WorkPlaneHeights ?? new List<double>()).Select(Format)));
			wallMarginBox = CreateTextBox(Format(result.WallMargin));
			factorBox = CreateTextBox(Format(result.MaintenanceFactor));
			radiosityBox = CreateCheckBox("Radiosity (inter-reflections)", result.UseRadiosity);
			patchBox = CreateTextBox(Format(result.PatchSize));
			ceilingBox = CreateTextBox(Format(result.CeilingReflectance));
			wallsBox = CreateTextBox(Format(result.WallReflectance));
			floorBox = CreateTextBox(Format(result.FloorReflectance));
			controlBox = new ComboBox { Height = 26, Margin = new Thickness(0, 4, 0, 4), VerticalContentAlignment = VerticalAlignment.Center };
			ThemeHelper.StyleComboBox(controlBox);
			// The items are the boxed enum values in declaration order. Assigning result.Control
			// then selects the item equal to it.
			foreach (ControlKind kind in Enum.GetValues(typeof(ControlKind)))
			{
				controlBox.Items.Add(kind);
			}
			controlBox.SelectedItem = result.Control;
			emergencyBox = CreateCheckBox("Emergency lighting", result.HasEmergency);
			scaleBox = CreateTextBox(Format(this.scale));

			// The initial state mirrors the check box, and the two handlers keep the box in step
			// afterwards.
			patchBox.IsEnabled = result.UseRadiosity;
			radiosityBox.Checked += (s, e) => patchBox.IsEnabled = true;
			radiosityBox.Unchecked += (s, e) => patchBox.IsEnabled = false;

			BuildLayout(document);
		}

		/// <summary>The edited settings; the same instance on every call.</summary>
		public LightingCalculator GetResult()
		{
			return result;
		}

		/// <summary>The scale; 1.0 when none was given.</summary>
		public double GetScale()
		{
			return scale;
		}

		private void BuildLayout(Document document)
		{
			Grid form = new Grid { Margin = new Thickness(20, 10, 20, 0) };
			ThemeHelper.ApplyTextForeground(form);
			// Column 0 holds the 250-wide labels, and column 1 takes the rest for the controls.
			form.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250) });
			form.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			AddField(form, "Grid spacing (m)", spacingBox);
			AddField(form, "Working-plane heights (m, separated by ;)", heightsBox);
			AddField(form, "Wall margin (m)", wallMarginBox);
			AddField(form, "Maintenance factor", factorBox);
			// The empty label leaves column 0 blank, because the check box carries its own text.
			AddField(form, "", radiosityBox);
			AddField(form, "Radiosity patch size (m)", patchBox);
			AddField(form, "Ceiling reflectance", ceilingBox);
			AddField(form, "Wall reflectance", wallsBox);
			AddField(form, "Floor reflectance", floorBox);
			AddField(form, "Lighting control", controlBox);
			AddField(form, "", emergencyBox);
			AddField(form, "Scale", scaleBox);
			ThemeHelper.LayOutDialog(this, 560, 700, "Calculation settings", document?.Title, form, ThemeHelper.CreateOkCancelRow(OnOk));
		}

		/// <summary>
		/// Reads every field; any unreadable or out-of-range value is listed and nothing is
		/// written to the settings.
		/// </summary>
		private void OnOk(object sender, RoutedEventArgs e)
		{
			List<string> problems = new List<string>();
			// Every Read call runs before the check for problems, so one warning lists all bad
			// fields at once. The 0 returned on failure is never stored.
			double spacing = Read(spacingBox, "Grid spacing", v => v > 0, "above 0", problems);
			double wallMargin = Read(wallMarginBox, "Wall margin", v => v >= 0, "0 or more", problems);
			double factor = Read(factorBox, "Maintenance factor", v => v > 0 && v <= 1, "above 0 and at most 1", problems);
			// The patch size is only used, and only editable, with radiosity on.
			bool radiosity = radiosityBox.IsChecked == true;
			// With radiosity off, the patch box is not read, so bad text in it is ignored and the
			// previous patch size is kept.
			double patch = radiosity ? Read(patchBox, "Radiosity patch size", v => v > 0, "above 0", problems) : result.PatchSize;
			double ceiling = Read(ceilingBox, "Ceiling reflectance", v => v >= 0 && v <= 1, "between 0 and 1", problems);
			double walls = Read(wallsBox, "Wall reflectance", v => v >= 0 && v <= 1, "between 0 and 1", problems);
			double floor = Read(floorBox, "Floor reflectance", v => v >= 0 && v <= 1, "between 0 and 1", problems);
			// This local shadows the scale field, which changes only at the end of OnOk.
			double scale = Read(scaleBox, "Scale", v => v > 0, "above 0", problems);
			List<double> heights = new List<double>();
			bool badHeight = false;
			// Parts are split on semicolon, space or tab, and the comma is a decimal sign in
			// Parse. So "0,8; 1.2" gives the parts "0,8" and "1.2", which become 0.8 and 1.2.
			foreach (string part in heightsBox.Text.Split(new[] { ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				double? height = Parse(part);
				// Each height must lie between 0 and 5 m inclusive. Each failing part gets its own
				// message, so "6; x" reports two problems.
				if (height.HasValue && height.Value >= 0 && height.Value <= 5.0)
				{
					heights.Add(height.Value);
				}
				else
				{
					badHeight = true;
					problems.Add("Working-plane heights: \"" + part + "\" is not a height between 0 and 5 m");
				}
			}
			// The "at least one" message appears only when no part was already reported, so blank
			// text gives one message, not two.
			if (heights.Count == 0 && !badHeight)
			{
				problems.Add("Working-plane heights: at least one height is needed");
			}
			if (controlBox.SelectedItem == null)
			{
				problems.Add("Lighting control: choose one");
			}
			if (problems.Count > 0)
			{
				// Shows one warning listing all problems and returns without setting DialogResult,
				// so the dialog stays open for correction.
				MessageBox.Show(string.Join(Environment.NewLine, problems), "Calculation settings", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			result.GridSpacing = spacing;
			result.WorkPlaneHeights = heights;
			result.WallMargin = wallMargin;
			result.MaintenanceFactor = factor;
			result.UseRadiosity = radiosity;
			result.PatchSize = patch;
			result.CeilingReflectance = ceiling;
			result.WallReflectance = walls;
			result.FloorReflectance = floor;
			result.Control = (ControlKind)controlBox.SelectedItem;
			result.HasEmergency = emergencyBox.IsChecked == true;
			this.scale = scale;
			DialogResult = true;
		}

		/// <summary>
		/// Parses the box and checks the range; on failure adds a line to problems and returns 0.
		/// </summary>
		private static double Read(TextBox box, string label, Func<double, bool> valid, string rule, List<string> problems)
		{
			// On failure the 0 it returns has no meaning. Callers rely on the added problem line
			// and must not use the value when problems is non-empty.
			double? value = Parse(box.Text);
			if (value.HasValue && valid(value.Value))
			{
				return value.Value;
			}
			problems.Add(label + ": enter a number " + rule);
			return 0.0;
		}

		/// <summary>
		/// Same reading as RoomViewModel: comma or dot as decimal sign, invariant culture.
		/// </summary>
		private static double? Parse(string text)
		{
			// Each comma becomes a dot: "1,5" reads as 1.5, but "1,234.5" becomes "1.234.5" and
			// fails. NumberStyles.Float allows exponents such as "1e-3" but no thousands
			// separators.
			string s = (text ?? string.Empty).Trim().Replace(',', '.');
			// TryParse accepts "NaN" and "Infinity" under the invariant culture, and these checks
			// turn such text into null.
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && !double.IsNaN(value) && !double.IsInfinity(value))
			{
				return value;
			}
			return null;
		}

		private static string Format(double value)
		{
			// Writes with a dot decimal sign, for example 0.8 becomes "0.8", so the text reads
			// back unchanged through Parse.
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static TextBox CreateTextBox(string text)
		{
			TextBox box = new TextBox { Text = text, Margin = new Thickness(0, 4, 0, 4) };
			ThemeHelper.StyleTextBox(box);
			return box;
		}

		private static CheckBox CreateCheckBox(string text, bool isChecked)
		{
			CheckBox box = new CheckBox { Content = text, IsChecked = isChecked, Margin = new Thickness(0, 8, 0, 8) };
			ThemeHelper.StyleCheckBox(box);
			return box;
		}

		private static void AddField(Grid form, string label, FrameworkElement control)
		{
			// The new row index is the current row count, so fields appear in the order AddField
			// is called. The label stays in column 0 by default.
			int row = form.RowDefinitions.Count;
			form.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			TextBlock labelText = ThemeHelper.CreateLabel(label);
			labelText.VerticalAlignment = VerticalAlignment.Center;
			Grid.SetRow(labelText, row);
			form.Children.Add(labelText);
			Grid.SetRow(control, row);
			Grid.SetColumn(control, 1);
			form.Children.Add(control);
		}
	}
}
