/*
 * Shows one themed modal message. The constructor is private, so ShowMessage is the only way in.
 * It builds a three-row grid: the header row, the scrolling message and the button. The grid is
 * wrapped in a shadow card, and ShowDialog blocks until the button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Antennas
{
	/// <summary>
	/// A modal message in the add-in's theme: title bar text, a header line, the message and one
	/// button that closes it.
	/// </summary>
	public class MessageDialog : Window
	{
		private MessageDialog(string title, string header, string message, string button)
		{
			ThemeHelper.ApplyWindowChrome(this, 460, 260);
			Title = title;

			Grid mainGrid = new Grid();
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The star row takes the height the auto rows leave, so a long message scrolls inside
			// it.
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			Border headerRow = ThemeHelper.CreateHeaderRow(title, header, this);
			Grid.SetRow(headerRow, 0);
			mainGrid.Children.Add(headerRow);

			ScrollViewer scrollViewer = new ScrollViewer
			{
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				Margin = new Thickness(20, 15, 20, 0),
				Content = new TextBlock
				{
					Text = message,
					TextWrapping = TextWrapping.Wrap,
					FontSize = 12,
					Foreground = new SolidColorBrush(ThemeHelper.TextPrimary)
				}
			};
			Grid.SetRow(scrollViewer, 1);
			mainGrid.Children.Add(scrollViewer);

			// IsDefault and IsCancel together let both Enter and Esc press this button.
			Button okButton = new Button
			{
				Content = button,
				MinWidth = 100,
				Height = 32,
				Margin = new Thickness(15),
				HorizontalAlignment = HorizontalAlignment.Right,
				IsDefault = true,
				IsCancel = true
			};
			ThemeHelper.StyleButton(okButton, true);
			// Setting DialogResult on a window shown with ShowDialog closes it.
			okButton.Click += (s, e) => DialogResult = true;
			Grid.SetRow(okButton, 2);
			mainGrid.Children.Add(okButton);

			// The card is 30 units smaller than the 460 x 260 window set by ApplyWindowChrome in
			// each direction.
			Content = ThemeHelper.WrapInShadowCard(mainGrid, 430, 230);
		}

		/// <summary>Shows the message and returns when the user closes it.</summary>
		public static void ShowMessage(string title, string header, string message, string button)
		{
			// The dialog result is ignored; the call only waits for the user to close the window.
			new MessageDialog(title, header, message, button).ShowDialog();
		}
	}
}
