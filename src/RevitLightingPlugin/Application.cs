using System;
using System.Reflection;
using Antennas;
using App.Folders;
using Autodesk.Revit.UI;
using RevitLightingPlugin.Commands;

namespace RevitLightingPlugin
{
	/// <summary>
	/// The add-in's entry point, named in RevitLightingPlugin.addin: one ribbon panel with a button
	/// per command. The calculation button stays disabled until ParametresCommand has stored the
	/// session's choices.
	/// </summary>
	public class Application : IExternalApplication
	{
		private static PushButton calculationButton;

		public Result OnStartup(UIControlledApplication application)
		{
			RibbonPanel panel = application.CreateRibbonPanel("Lighting");
			string assemblyPath = Assembly.GetExecutingAssembly().Location;
			AddButton(panel, assemblyPath, typeof(ParametresCommand), "Settings");
			calculationButton = AddButton(panel, assemblyPath, typeof(LightingCalculationCommand), "Calculation");
			calculationButton.Enabled = false;
			AddButton(panel, assemblyPath, typeof(ShowDialogCommand), "Folders");
			AddButton(panel, assemblyPath, typeof(DoNothingCommand), "Idle");
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			FileLogger.EndSession();
			return Result.Succeeded;
		}

		public static void SetCalculReady(bool ready)
		{
			if (calculationButton != null)
			{
				calculationButton.Enabled = ready;
			}
		}

		private static PushButton AddButton(RibbonPanel panel, string assemblyPath, Type command, string text)
		{
			PushButtonData data = new PushButtonData(command.Name, text, assemblyPath, command.FullName)
			{
				LargeImage = ThemeHelper.RenderAppIcon(32),
				Image = ThemeHelper.RenderAppIcon(16)
			};
			return (PushButton)panel.AddItem(data);
		}
	}
}
