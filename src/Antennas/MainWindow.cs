/*
 * Lays out a folder-settings window in code: two folder sections, a pairing checkbox, a progress
 * bar, a status line, and Reset, Close and Scan buttons. Every edit goes straight to the
 * FolderSettings singleton, and Refresh then reads the lists back, so the window shows what the
 * settings hold rather than any local copy. Scan runs FileScanner on a worker thread while SetBusy
 * disables the buttons and the checkbox. Progress steps are marshalled back through the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Folders;
using Microsoft.Win32;

namespace Antennas
{
	/// <summary>
	/// The folder settings of FolderSettings (the primary and secondary folder lists) and a scan
	/// of those folders. Every change is saved at once by FolderSettings.
	/// </summary>
	public class MainWindow : Window
	{
		private readonly ListBox primaryList = new ListBox { Height = 150 };
		private readonly ListBox secondaryList = new ListBox { Height = 150 };
		/// <summary>
		/// Maximum starts at 1 and is replaced by the scanner's total on each progress step.
		/// </summary>
		private readonly ProgressBar progressBar = new ProgressBar { Height = 8, Margin = new Thickness(0, 10, 0, 4), Minimum = 0, Maximum = 1 };
		private readonly TextBlock statusText = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11 };
		/// <summary>
		/// Every button made by CreateButton is recorded here so SetBusy can disable it during a
		/// scan.
		/// </summary>
		private readonly List<Button> actionButtons = new List<Button>();
		private readonly CheckBox matchBox = new CheckBox { Content = "Pair primary and secondary files in a scan", Margin = new Thickness(0, 4, 0, 0) };

		public MainWindow()
		{
			StackPanel body = new StackPanel { Margin = new Thickness(20, 6, 20, 0) };
			ThemeHelper.ApplyTextForeground(body);
			body.Children.Add(BuildFolderSection("Primary folders", primaryList, path => FolderSettings.GetInstance().AddDirectory(path), path => FolderSettings.GetInstance().RemoveDirectory(path)));
			body.Children.Add(BuildFolderSection("Secondary folders", secondaryList, path => FolderSettings.GetInstance().AddSecondaryDirectory(path), path => FolderSettings.GetInstance().RemoveSecondaryDirectory(path)));
			ThemeHelper.StyleCheckBox(matchBox);
			// Click is raised by the user, not by Refresh setting IsChecked, so only a real toggle
			// writes and saves the setting.
			matchBox.Click += (s, e) =>
			{
				// IsChecked is nullable; comparing with true maps null to false.
				FolderSettings.GetInstance().GetSettings().Dimensions.MatchFiles = matchBox.IsChecked == true;
				FolderSettings.GetInstance().Save();
			};
			body.Children.Add(matchBox);
			body.Children.Add(progressBar);
			statusText.Foreground = new SolidColorBrush(ThemeHelper.TextSecondary);
			body.Children.Add(statusText);

			// LastChildFill is off so the last button added, Scan, keeps its own width instead of
			// stretching.
			DockPanel buttonBar = new DockPanel { Margin = new Thickness(15), LastChildFill = false };
			Button resetButton = CreateButton("Reset to defaults", false, OnReset);
			DockPanel.SetDock(resetButton, Dock.Left);
			buttonBar.Children.Add(resetButton);
			Button closeButton = CreateButton("Close", false, (s, e) => DialogResult = true);
			closeButton.IsCancel = true;
			closeButton.Margin = new Thickness(0);
			// Removing Close from the list keeps it enabled while a scan runs.
			actionButtons.Remove(closeButton);
			DockPanel.SetDock(closeButton, Dock.Right);
			buttonBar.Children.Add(closeButton);
			// Scan is docked right after Close, so it sits just left of Close.
			Button scanButton = CreateButton("Scan", true, OnScan);
			DockPanel.SetDock(scanButton, Dock.Right);
			buttonBar.Children.Add(scanButton);

			ThemeHelper.LayOutDialog(this, 860, 720, "Folder settings", "Folders searched for data files", body, buttonBar);
			// Shows the saved state when the window opens.
			Refresh();
		}

		/// <summary>
		/// A titled list with a path box, Browse, Add and Remove; add and remove go through
		/// FolderSettings, then the lists are read again.
		/// </summary>
		private StackPanel BuildFolderSection(string title, ListBox list, Action<string> add, Action<string> remove)
		{
			StackPanel section = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
			section.Children.Add(ThemeHelper.CreateLabel(title, true, 12));
			list.Foreground = new SolidColorBrush(ThemeHelper.TextPrimary);
			list.BorderBrush = new SolidColorBrush(ThemeHelper.BorderGray);
			section.Children.Add(list);

			DockPanel row = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
			TextBox pathBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
			ThemeHelper.StyleTextBox(pathBox);
			Button browseButton = CreateButton("Browse...", false, (s, e) =>
			{
				string folder = PickFolder();
				if (folder != null)
				{
					pathBox.Text = folder;
				}
			});
			Button addButton = CreateButton("Add", true, (s, e) =>
			{
				// An empty or whitespace entry trims to an empty string, which Directory.Exists
				// rejects, so it gets the warning below.
				string path = pathBox.Text.Trim();
				if (!Directory.Exists(path))
				{
					MessageBox.Show("Folder not found: " + path, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				add(path);
				pathBox.Text = string.Empty;
				Refresh();
			});
			Button removeButton = CreateButton("Remove", false, (s, e) =>
			{
				// With nothing selected, SelectedItem is null, the pattern fails and the click
				// does nothing.
				if (list.SelectedItem is string path)
				{
					remove(path);
					Refresh();
				}
			});
			removeButton.Margin = new Thickness(0);
			// Docking right in this order puts Remove rightmost, then Add, then Browse. The path
			// box, added last, fills the space that remains.
			foreach (Button button in new[] { removeButton, addButton, browseButton })
			{
				DockPanel.SetDock(button, Dock.Right);
				row.Children.Add(button);
			}
			row.Children.Add(pathBox);
			section.Children.Add(row);
			return section;
		}

		/// <summary>Shows the saved lists and pairing setting.</summary>
		private void Refresh()
		{
			ProjectData settings = FolderSettings.GetInstance().GetSettings();
			// The primary list shows settings.Report.Headers and the secondary list
			// settings.Report.Footers. Both are copied into new lists, so each Refresh hands the
			// ListBox a new source and it reloads.
			primaryList.ItemsSource = new List<string>(settings.Report.Headers);
			secondaryList.ItemsSource = new List<string>(settings.Report.Footers);
			matchBox.IsChecked = settings.Dimensions.MatchFiles;
		}

		private void OnReset(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Replace the folder settings with the defaults?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				FolderSettings.GetInstance().ResetToDefaults();
				Refresh();
			}
		}

		/// <summary>
		/// Runs the scan off the window's thread; progress steps come back through the dispatcher.
		/// </summary>
		private async void OnScan(object sender, RoutedEventArgs e)
		{
			SetBusy(true);
			progressBar.Value = 0;
			statusText.Text = "Scanning...";
			FileScanner scanner = new FileScanner();
			// The listener is called on the scan's thread, so the control updates are queued onto
			// the window's thread. Math.Max keeps the maximum at least 1 when the total is 0.
			scanner.AddProgressListener((current, total, item) => Dispatcher.BeginInvoke(new Action(() =>
			{
				progressBar.Maximum = Math.Max(total, 1);
				progressBar.Value = current;
				statusText.Text = item;
			})));
			try
			{
				// The await resumes on the window's thread, so the lines after it can touch the
				// controls directly.
				ScanResult result = await Task.Run(() => scanner.ScanFiles());
				progressBar.Value = progressBar.Maximum;
				statusText.Text = "Scan of " + result.ScanTime() + ": "
					+ result.PrimaryFiles().Count + " primary files, "
					+ result.SecondaryFiles().Count + " secondary files, "
					+ result.TotalFiles() + " in all, "
					+ result.Matches().Count + " pairs.";
			}
			catch (Exception ex)
			{
				// Any exception from the scan ends up here, and the window stays usable.
				statusText.Text = "Scan failed: " + ex.Message;
			}
			finally
			{
				// Runs on success and on failure, so the buttons are always enabled again.
				SetBusy(false);
			}
		}

		private void SetBusy(bool busy)
		{
			foreach (Button button in actionButtons)
			{
				button.IsEnabled = !busy;
			}
			matchBox.IsEnabled = !busy;
		}

		/// <summary>
		/// WPF has no folder picker: the file dialog is asked for a name that need not exist, and
		/// the folder it was in is taken. Null when cancelled.
		/// </summary>
		private static string PickFolder()
		{
			OpenFileDialog dialog = new OpenFileDialog
			{
				ValidateNames = false,
				CheckFileExists = false,
				CheckPathExists = true,
				FileName = "Select this folder"
			};
			// For example, a chosen name of C:\Data\Select this folder gives C:\Data.
			return dialog.ShowDialog() == true ? Path.GetDirectoryName(dialog.FileName) : null;
		}

		private Button CreateButton(string text, bool primary, RoutedEventHandler onClick)
		{
			Button button = new Button { Content = text, MinWidth = 90, Height = 30, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 0, 8, 0) };
			ThemeHelper.StyleButton(button, primary);
			button.Click += onClick;
			// Registering here is what lets SetBusy reach every button, including those in the
			// folder sections.
			actionButtons.Add(button);
			return button;
		}
	}
}
