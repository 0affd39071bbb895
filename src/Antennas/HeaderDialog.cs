using System.Windows;
using System.Windows.Controls;
using Localization;

namespace Antennas
{
	/// <summary>
	/// Asks for the report header before the PDF export.
	/// </summary>
	public class HeaderDialog : Window
	{
		private readonly TextBox projectNameBox = CreateTextBox();
		private readonly TextBox projectInfoBox = CreateTextBox();
		private readonly TextBox authorBox = CreateTextBox();
		private readonly TextBox reviewerBox = CreateTextBox();
		private readonly TextBox standardBox = CreateTextBox();
		private readonly TextBox projectNumberBox = CreateTextBox();

		public string ProjectName { get; private set; } = string.Empty;

		public string ProjectInfo { get; private set; } = string.Empty;

		public string Author { get; private set; } = string.Empty;

		public string Reviewer { get; private set; } = string.Empty;

		public string Standard { get; private set; } = string.Empty;

		public string ProjectNumber { get; private set; } = string.Empty;

		public HeaderDialog()
		{
			// The catalogue of activities is that of EN 12464-1.
			standardBox.Text = "EN 12464-1";

			// The labels are those PdfReport prints beside the same values on the cover page.
			StackPanel fields = new StackPanel { Margin = new Thickness(20, 6, 20, 0) };
			ThemeHelper.ApplyTextForeground(fields);
			AddField(fields, Strings.Bu(), projectNameBox);
			AddField(fields, Strings.BO(), projectInfoBox);
			AddField(fields, Strings.Bx(), authorBox);
			AddField(fields, Strings.BY(), reviewerBox);
			AddField(fields, Strings.By(), standardBox);
			AddField(fields, Strings.Bw(), projectNumberBox);
			ThemeHelper.LayOutDialog(this, 520, 520, "Report header", null, fields, ThemeHelper.CreateOkCancelRow(OnOk));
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
			ProjectName = projectNameBox.Text.Trim();
			ProjectInfo = projectInfoBox.Text.Trim();
			Author = authorBox.Text.Trim();
			Reviewer = reviewerBox.Text.Trim();
			Standard = standardBox.Text.Trim();
			ProjectNumber = projectNumberBox.Text.Trim();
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
