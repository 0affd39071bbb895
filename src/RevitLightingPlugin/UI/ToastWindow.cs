using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Antennas;

namespace RevitLightingPlugin.UI
{
	/// <summary>
	/// Small topmost progress note shown while a calculation runs. It lives on its own UI thread,
	/// so it keeps repainting while the calling thread is busy; every call from outside is passed
	/// to that thread. At most one toast exists at a time.
	/// </summary>
	public class ToastWindow : Window
	{
		private static readonly object sync = new object();
		private static ToastWindow current;

		private readonly TextBlock messageText;

		private ToastWindow()
		{
			ThemeHelper.ApplyWindowChrome(this, 380, 110);
			Title = "Lighting calculation";
			Topmost = true;
			ShowInTaskbar = false;
			ShowActivated = false;
			// Bottom right of the work area instead of the centre set by ApplyWindowChrome.
			WindowStartupLocation = WindowStartupLocation.Manual;
			Left = SystemParameters.WorkArea.Right - Width - 16;
			Top = SystemParameters.WorkArea.Bottom - Height - 16;

			StackPanel panel = new StackPanel { Margin = new Thickness(16, 12, 16, 12), VerticalAlignment = VerticalAlignment.Center };
			messageText = new TextBlock
			{
				Text = string.Empty,
				FontSize = 12,
				TextWrapping = TextWrapping.Wrap,
				TextTrimming = TextTrimming.CharacterEllipsis,
				MaxHeight = 36,
				Foreground = new SolidColorBrush(ThemeHelper.TextPrimary)
			};
			panel.Children.Add(messageText);
			panel.Children.Add(new ProgressBar
			{
				IsIndeterminate = true,
				Height = 6,
				Margin = new Thickness(0, 10, 0, 0),
				Foreground = new SolidColorBrush(ThemeHelper.AccentBlue),
				Background = new SolidColorBrush(ThemeHelper.BackgroundMuted),
				BorderThickness = new Thickness(0)
			});
			Content = ThemeHelper.WrapInShadowCard(panel, 360, 90);
		}

		/// <summary>
		/// Dismisses any toast still shown, then starts a new one on its own thread and returns it
		/// once it is shown; null when it cannot be shown (no WPF, no display).
		/// </summary>
		public static ToastWindow StartAndShow()
		{
			Dismiss();
			try
			{
				ToastWindow toast = null;
				ManualResetEvent shown = new ManualResetEvent(false);
				Thread thread = new Thread(() =>
				{
					try
					{
						toast = new ToastWindow();
						// Closing the window ends this thread's dispatcher loop, and so the thread.
						toast.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
						toast.Show();
					}
					catch
					{
						toast = null;
					}
					finally
					{
						shown.Set();
					}
					if (toast != null)
					{
						Dispatcher.Run();
					}
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.IsBackground = true;
				thread.Start();
				shown.WaitOne();
				shown.Close();
				lock (sync)
				{
					current = toast;
				}
				return toast;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>Replaces the text; safe from any thread.</summary>
		public void SetMessage(string message)
		{
			try
			{
				Dispatcher.BeginInvoke(new Action(() => messageText.Text = message ?? string.Empty));
			}
			catch
			{
				// A toast whose thread has ended shows nothing more.
			}
		}

		/// <summary>Closes the current toast, if any; further calls do nothing.</summary>
		public static void Dismiss()
		{
			ToastWindow toast;
			lock (sync)
			{
				toast = current;
				current = null;
			}
			if (toast == null)
			{
				return;
			}
			try
			{
				toast.Dispatcher.BeginInvoke(new Action(toast.Close));
			}
			catch
			{
			}
		}
	}
}
