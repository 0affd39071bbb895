/*
 * Opens MainWindow modally and returns Succeeded once it closes. Any exception while creating or
 * showing it goes into Revit's message and a task dialog, and the command returns Failed.
 */
using System;
using Antennas;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Localization;

namespace App.Folders
{
	[Transaction(TransactionMode.Manual)]
	public class ShowDialogCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				MainWindow mainWindow = new MainWindow();
				mainWindow.ShowDialog();
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				message = Strings.nR() + ex.Message;
				TaskDialog.Show(Strings.P(), Strings.nr() + ex.Message);
				return Result.Failed;
			}
		}
	}
}
