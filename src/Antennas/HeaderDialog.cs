using System.Windows;
using System.Windows.Controls;
using Localization;

namespace Antennas
{
	/// <summary>
	/// Asks for the report header before the PDF export. The property names are those
	/// ReportWindow passes to PdfReport.Generate; each comment says which header field it holds.
	/// </summary>
	public class HeaderDialog : Window
	{
		private readonly TextBox projectNameBox = CreateTextBox();
		private readonly TextBox projectInfoBox = CreateTextBox();
		private readonly TextBox authorBox = CreateTextBox();
		private readonly TextBox reviewerBox = CreateTextBox();
		private readonly TextBox standardBox = CreateTextBox();
		private readonly TextBox projectNumberBox = CreateTextBox();

		/// <summary>Project name.</summary>
		public string RequiredIlluminance { get; private set; } = string.Empty;

		/// <summary>Project information.</summary>
		public string MinDensity { get; private set; } = string.Empty;

		/// <summary>Author.</summary>
		public string MaxDensity { get; private set; } = string.Empty;

		/// <summary>Reviewer.</summary>
		public string SelectedDensity { get; private set; } = string.Empty;

		/// <summary>Standard.</summary>
		public string SelectedSystem { get; private set; } = string.Empty;

		/// <summary>Project number.</summary>
		public string SelectedIntensityTable { get; private set; } = string.Empty;

		public HeaderDialog()
		{
			ThemeHelper.ApplyWindowChrome(this, 520, 520);
			Title = "Report header";
			// The catalogue of activities is that of EN 12464-1.
			standardBox.Text = "EN 12464-1";

			Grid mainGrid = new Grid();
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			Border header = ThemeHelper.CreateHeaderRow("Report header", null, this);
			Grid.SetRow(header, 0);
			mainGrid.Children.Add(header);

			// The labels are those PdfReport prints beside the same values on the cover page.
			StackPanel fields = new StackPanel { Margin = new Thickness(20, 6, 20, 0) };
			ThemeHelper.ApplyTextForeground(fields);
			AddField(fields, Strings.Bu(), projectNameBox);
			AddField(fields, Strings.BO(), projectInfoBox);
			AddField(fields, Strings.Bx(), authorBox);
			AddField(fields, Strings.BY(), reviewerBox);
			AddField(fields, Strings.By(), standardBox);
			AddField(fields, Strings.Bw(), projectNumberBox);
			ScrollViewer scrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = fields };
			Grid.SetRow(scrollViewer, 1);
			mainGrid.Children.Add(scrollViewer);

			StackPanel buttonPanel = ThemeHelper.CreateOkCancelRow(OnOk);
			Grid.SetRow(buttonPanel, 2);
			mainGrid.Children.Add(buttonPanel);

			Content = ThemeHelper.WrapInShadowCard(mainGrid, 490, 490);
			Loaded += (s, e) => projectNameBox.Focus();
		}

		/// <summary>
		/// The project name heads every page of the report, so it may not be empty.
		/// </summary>
		private void OnOk(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(projectNameBox.Text))
			{
				MessageBox.Show("Enter the project name.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				projectNameBox.Focus();
				return;
			}
			RequiredIlluminance = projectNameBox.Text.Trim();
			MinDensity = projectInfoBox.Text.Trim();
			MaxDensity = authorBox.Text.Trim();
			SelectedDensity = reviewerBox.Text.Trim();
			SelectedSystem = standardBox.Text.Trim();
			SelectedIntensityTable = projectNumberBox.Text.Trim();
			DialogResult = true;
		}

		private static TextBox CreateTextBox()
		{
			TextBox box = new TextBox();
			ThemeHelper.StyleTextBox(box);
			return box;
		}

		private static void AddField(StackPanel panel, string label, TextBox box)
		{
			panel.Children.Add(ThemeHelper.CreateLabel(label, true));
			panel.Children.Add(box);
		}
	}
}
