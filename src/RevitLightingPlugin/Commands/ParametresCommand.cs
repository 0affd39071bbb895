/*
 * Collects the same rooms, activities, settings and per-room views as the calculation command, but
 * only stores them for later. Each dialog opens with the values already held in LightingSession,
 * so repeating the command starts from the previous choices. Cancelling any dialog returns
 * Cancelled and leaves the session unchanged, because the setters run only after the last dialog
 * closes with true. On success the application is flagged ready for calculation and the user sees
 * a confirmation with the room count.
 */
using System;
using System.Collections.Generic;
using Antennas;
using App.Folders;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Localization;
using RevitLightingPlugin.UI;

namespace RevitLightingPlugin.Commands
{
	[Transaction(TransactionMode.Manual)]
	public class ParametresCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			FileLogger.WriteSection(Strings.nS());
			FileLogger.Info(Strings.ns(), Strings.nT());
			try
			{
				Document document = commandData.Application.ActiveUIDocument.Document;
				RoomSelectionDialog selectionDialog = new RoomSelectionDialog(document, LightingSession.GetRooms(), LightingSession.GetActivityTypes(), LightingSession.GetSettings());
				if (selectionDialog.ShowDialog() != true)
				{
					FileLogger.Warning(Strings.ns(), Strings.nt());
					return Result.Cancelled;
				}
				List<Room> selectedRooms = selectionDialog.Rooms();
				Dictionary<ElementId, RoomActivityType> selectedActivities = selectionDialog.RoomActivities();
				// An empty selection shows a message and returns Failed, before any session value
				// is written.
				if (selectedRooms == null || selectedRooms.Count == 0)
				{
					MessageDialog.ShowMessage(Strings.D(), Strings.p(), Strings.Ny(), Strings.q());
					return Result.Failed;
				}

				SettingsDialog settingsDialog = new SettingsDialog(document, LightingSession.GetSettings(), LightingSession.GetScale());
				if (settingsDialog.ShowDialog() != true)
				{
					FileLogger.Warning(Strings.ns(), Strings.nU());
					return Result.Cancelled;
				}
				// The settings result is tagged with the category name and index chosen in the
				// room dialog.
				settingsDialog.GetResult().Description = selectionDialog.SelectedCategoryName();
				settingsDialog.GetResult().Stage = selectionDialog.SelectedCategoryIndex();

				RoomSettingsWindow roomSettingsWindow = new RoomSettingsWindow(document, selectedRooms, LightingSession.GetRoomEntries());
				if (roomSettingsWindow.ShowDialog() != true)
				{
					FileLogger.Warning(Strings.ns(), Strings.nu());
					return Result.Cancelled;
				}

				// The session is written in this order. If a later setter throws, the values
				// stored before it remain in place while the catch below returns Failed.
				LightingSession.SetRooms(selectedRooms);
				LightingSession.SetActivityTypes(selectedActivities);
				LightingSession.SetSettings(settingsDialog.GetResult());
				LightingSession.SetScale(settingsDialog.GetScale());
				LightingSession.SetRoomEntries(roomSettingsWindow.Results());
				FileLogger.Info(Strings.ns(), Strings.nV() + selectedRooms.Count + Strings.nv() + Strings.nW() + settingsDialog.GetResult().GridSpacing + Strings.Gx());
				// The ready flag is reached only when all three dialogs were confirmed and the
				// session was updated.
				Application.SetCalculReady(true);
				MessageDialog.ShowMessage(Strings.nw(), Strings.nX(), Strings.nx() + selectedRooms.Count + Strings.nY() + Strings.ny(), Strings.q());
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				// Any exception is logged as fatal, copied into message and shown to the user.
				FileLogger.Fatal(Strings.ns(), Strings.nZ(), ex);
				message = ex.Message;
				MessageDialog.ShowMessage(Strings.P(), Strings.p(), Strings.Mk() + ex.Message, Strings.q());
				return Result.Failed;
			}
		}
	}
}
