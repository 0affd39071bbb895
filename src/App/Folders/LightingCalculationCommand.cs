/*
 * Runs the room lighting study inside Revit from start to finish. Three modal dialogs collect
 * rooms with their activity types, global calculation settings and per-room views, and cancelling
 * any of them ends the command as Cancelled. Plan and isometric images are exported for each room
 * first. Every room is then calculated at each working-plane height, and the results become
 * ReviewItem entries with criteria, luminaire findings, remarks and energy figures. Temporary
 * views are deleted afterwards, a report window is shown, and rooms are coloured only if the
 * report is confirmed; progress goes to a toast window and a file log throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Antennas;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Localization;
using RevitLightingPlugin.Models;
using RevitLightingPlugin.UI;

namespace App.Folders
{
	/// <summary>
	/// Manual transaction mode means Revit opens no transaction around Execute.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class LightingCalculationCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// The stopwatch spans the whole command, but its elapsed time is logged only on the
			// successful path.
			Stopwatch stopwatch = Stopwatch.StartNew();
			FileLogger.WriteSection(Strings.NT());
			FileLogger.Info(Strings.Nt(), Strings.NU());
			FileLogger.LogWithParameters(Strings.Nu(), Strings.NV(), Array.Empty<object>());
			try
			{
				UIDocument uiDocument = commandData.Application.ActiveUIDocument;
				Document document = uiDocument.Document;
				FileLogger.Info(Strings.Nt(), Strings.Nv() + document.Title);
				FileLogger.Debug(Strings.Nt(), Strings.NW());
				// All three presets are passed as null here, whereas ParametresCommand fills them
				// from LightingSession.
				RoomSelectionDialog selectionDialog = new RoomSelectionDialog(document, null, null, null);
				// ShowDialog returns a nullable bool, so both false and null count as
				// cancellation.
				if (selectionDialog.ShowDialog() != true)
				{
					FileLogger.Warning(Strings.Nt(), Strings.Nw());
					FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.NX());
					return Result.Cancelled;
				}
				List<Room> selectedRooms = selectionDialog.Rooms();
				Dictionary<ElementId, RoomActivityType> selectedActivities = selectionDialog.RoomActivities();
				FileLogger.Info(Strings.Nt(), selectedRooms.Count + Strings.Nx());

				// An empty selection tells the user and ends as Failed rather than Cancelled.
				if (selectedRooms == null || selectedRooms.Count == 0)
				{
					FileLogger.Warning(Strings.Nt(), Strings.NY());
					TaskDialog.Show(Strings.P(), Strings.Ny());
					FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.o());
					return Result.Failed;
				}

				FileLogger.Debug(Strings.Nt(), Strings.NZ());
				SettingsDialog settingsDialog = new SettingsDialog(document, null, null);
				if (settingsDialog.ShowDialog() != true)
				{
					FileLogger.Warning(Strings.Nt(), Strings.Nz());
					FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.NX());
					return Result.Cancelled;
				}
				// settings is the base that every room starts from in the calculation loop below.
				LightingCalculator settings = settingsDialog.GetResult();
				double scale = settingsDialog.GetScale();
				FileLogger.Info(Strings.Nt(), Strings.nA() + settings.GridSpacing + Strings.na() + string.Join(Strings.nB(), settings.WorkPlaneHeights) + Strings.nb() + scale.ToString(Strings.aP()));

				FileLogger.Debug(Strings.Nt(), Strings.nC());
				RoomSettingsWindow roomSettingsWindow = new RoomSettingsWindow(document, selectedRooms, null);
				if (roomSettingsWindow.ShowDialog() != true)
				{
					FileLogger.Warning(Strings.Nt(), Strings.nc());
					FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.NX());
					return Result.Cancelled;
				}

				Dictionary<ElementId, RoomViewSelection> roomViews = roomSettingsWindow.Results();
				FileLogger.Info(Strings.Nt(), Strings.nD() + roomViews.Count + Strings.nd());

				// Each toast call uses ?., so a null toast only skips the progress messages; the
				// static Dismiss is called on every exit path.
				ToastWindow toast = ToastWindow.StartAndShow();
				try
				{
					FileLogger.Info(Strings.Nt(), Strings.nE());
					toast?.SetMessage(Strings.lp());
					RoomLightingCalculator calculator = new RoomLightingCalculator(document);
					List<ReviewItem> reviewItems = new List<ReviewItem>();
					List<(Room, ReviewItem)> calculatedRooms = new List<(Room, ReviewItem)>();
					// Exported images, diagrams and heatmaps all go under one folder in the user's
					// temp path.
					string tempDir = Path.Combine(Path.GetTempPath(), Strings.EA(), Strings.lQ());
					FileLogger.Debug(Strings.Nt(), Strings.ne() + tempDir);
					RoomImageExporter exporter = new RoomImageExporter(document, tempDir);
					Dictionary<ElementId, ExportResult> exportsByRoom = new Dictionary<ElementId, ExportResult>();
					FileLogger.Info(Strings.Nt(), Strings.nF());
					toast?.SetMessage(Strings.lq());
					// Images for all rooms are exported before any calculation starts. A room with
					// no entry in roomViews is exported with null plan and view ids.
					foreach (Room room in selectedRooms)
					{
						FileLogger.Debug(Strings.Nt(), Strings.nf() + room.Name);
						toast?.SetMessage(Strings.lR() + room.Name);
						ElementId planId = null;
						ElementId viewId = null;
						if (roomViews.ContainsKey(room.Id))
						{
							planId = roomViews[room.Id].PlanId();
							viewId = roomViews[room.Id].ViewId();
						}
						exportsByRoom[room.Id] = exporter.ExportRoomWithViews(room, planId, viewId);
					}
					FileLogger.WriteSection(Strings.lr());
					FileLogger.Info(Strings.Nt(), Strings.nG() + selectedRooms.Count + Strings.nd());
					toast?.SetMessage(Strings.lS());

					foreach (Room room in selectedRooms)
					{
						// Each room is timed separately, and the duration is logged only when the
						// room completes without an exception.
						Stopwatch roomStopwatch = Stopwatch.StartNew();
						FileLogger.Info(Strings.Nt(), Strings.ng() + room.Name + Strings.Ch() + room.Number + Strings.BG());
						toast?.SetMessage(Strings.lT() + room.Name);
						// An exception anywhere in this block is reported for this room alone, and
						// the loop moves on. Such a room gets no ReviewItem and is left out of
						// colouring.
						try
						{
							RoomActivityType activity = null;
							if (selectedActivities.ContainsKey(room.Id))
							{
								activity = selectedActivities[room.Id];
								FileLogger.Debug(Strings.Nt(), Strings.nH() + activity.DisplayName + Strings.nh() + activity.RequiredLux + Strings.nI());
							}
							// The room's own factor and working-plane height, when it has them.
							LightingCalculator roomSettings = settings;
							if (activity != null && activity.MaintenanceFactor.HasValue)
							{
								roomSettings = roomSettings.WithMaintenanceFactor(activity.MaintenanceFactor.Value);
							}
							// When only IncludeFloor is set, the height falls back to the global
							// settings.PrimaryHeight.
							if (activity != null && (activity.WorkPlaneHeight.HasValue || activity.IncludeFloor))
							{
								roomSettings = roomSettings.WithWorkPlaneHeight(activity.WorkPlaneHeight ?? settings.PrimaryHeight, activity.IncludeFloor);
							}

							ReviewItem item = new ReviewItem();
							item.RoomName(room.Name);
							item.RoomNumber(room.Number);
							item.GridSpacing(roomSettings.GridSpacing);
							item.WallMargin(roomSettings.WallMargin);
							item.EffectiveFactor(roomSettings.EffectiveFactor());
							Parameter areaParameter = room.get_Parameter(BuiltInParameter.ROOM_AREA);
							if (areaParameter != null && areaParameter.HasValue)
							{
								// ROOM_AREA is in Revit's internal square feet, and 0.092903
								// converts it to square metres: 100 ft² becomes 9.29 m². Without a
								// value, no area is set here.
								item.RoomArea(areaParameter.AsDouble() * 0.092903);
							}

							item.RoomHeight(RoomHeightCalculator.GetRoomHeightMeters(room));
							if (exportsByRoom.ContainsKey(room.Id))
							{
								ExportResult export = exportsByRoom[room.Id];
								item.PlanImagePath(export.PlanImagePath());
								item.IsometricImagePath(export.IsometricImagePath());
							}
							item.Criteria(new List<Criterion>());
							// One calculation runs per working-plane height, and a null summary
							// adds no criterion for that height.
							foreach (double height in roomSettings.WorkPlaneHeights)
							{
								FileLogger.Debug(Strings.Nt(), Strings.ni() + height.ToString(Strings.aP()) + Strings.Gx());

								LightingSummary summary = calculator.CalculateRoomWithParameters(room, roomSettings, height);
								if (summary != null)
								{
									string diagramPath = null;
									// The diagram and the heatmap are drawn only when the summary
									// has measure points.
									if (summary.MeasurePoints().Count > 0)
									{
										diagramPath = Path.Combine(tempDir, Strings.lt() + room.Id.Value + Strings.lU() + height.ToString(Strings.aP()) + Strings.LT());
										try
										{
											// Without an activity the threshold is 500 lux, the
											// same default that the compliance checks below use.
											int requiredLux = activity != null ? activity.RequiredLux : 500;
											RoomDiagramRenderer.RenderRoomDiagram(room, summary.MeasurePoints(), requiredLux, diagramPath, roomSettings.GridSpacing, roomSettings.WallMargin);
										}
										catch
										{
											// A rendering failure is swallowed and leaves the
											// criterion without a diagram instead of failing the
											// whole room.
											diagramPath = null;
										}
									}
									string heatmapPath = null;
									if (summary.MeasurePoints().Count > 0)
									{
										heatmapPath = Path.Combine(tempDir, Strings.lv() + room.Id.Value + Strings.lU() + height.ToString(Strings.aP()) + Strings.LT());
										try
										{
											int requiredLux = activity != null ? activity.RequiredLux : 500;
											HeatmapRenderer.RenderHeatmap(summary.MeasurePoints(), room.Name, requiredLux, heatmapPath, 1200, 1600);
										}
										catch
										{
											heatmapPath = null;
										}
									}

									Criterion criterion = new Criterion();
									criterion.Height(height);
									criterion.Illuminance(summary.AverageIlluminance());
									criterion.MinimumIlluminance(summary.MinimumIlluminance());
									criterion.MaximumIlluminance(summary.MaximumIlluminance());
									criterion.Uniformity(summary.LocalUniformity());
									criterion.UniformityRatio(summary.UniformityRatio());
									criterion.DiagramPath(diagramPath);
									criterion.HeatmapPath(heatmapPath);
									criterion.MeasurePoints(summary.MeasurePoints());
									// Per-height compliance compares only the average illuminance
									// with the required lux, which is 500 when no activity is set.
									criterion.IsCompliant(activity != null ? summary.AverageIlluminance() >= activity.RequiredLux : summary.AverageIlluminance() >= 500.0);

									item.Criteria().Add(criterion);
									FileLogger.Info(Strings.Nt(), Strings.lX() + height.ToString(Strings.aP()) + Strings.lx() + criterion.Illuminance().ToString(Strings.br()) + Strings.ge() + criterion.Uniformity().ToString(Strings.aP()));

									// Room-wide figures are copied from this summary while the
									// luminaire count is still zero. Once a summary with a
									// non-zero count has been copied, later heights leave them
									// untouched.
									if (item.LuminaireCount() == 0)
									{
										item.LuminaireCount(summary.LuminaireCount());
										item.TotalPower(summary.TotalPower());
										item.AverageIlluminance(summary.AverageIlluminance());
										item.GlareRating(summary.GlareRating());
										item.GlareNote(summary.GlareNote());
										item.Samples(summary.Samples());
										if (summary.Luminaires() != null)
										{
											// Luminaires are grouped by name, manufacturer and
											// reference, and flux, power and colour temperature
											// come from the first member of each group. Five
											// identical fittings therefore become one finding with
											// Count 5.
											List<Finding> luminaires = summary.Luminaires().GroupBy((LuminaireInfo z) => new
											{
												Nom = z.Nom,
												Fabricant = z.Fabricant,
												Reference = z.Reference
											}).Select((g) =>
											{
												Finding finding = new Finding();
												finding.Name(g.Key.Nom);
												finding.Manufacturer(g.Key.Fabricant);
												finding.Reference(g.Key.Reference);
												finding.Count(g.Count());
												finding.LuminousFlux(g.First().FluxLumineux);
												finding.Power(g.First().Puissance);
												finding.ColorTemperature(g.First().TemperatureCouleur);
												return finding;
											}).ToList();
											item.Luminaires(luminaires);
										}
									}
								}
							}

							// Room-level values copy the first height in roomSettings.WorkPlaneHeights. With
							// no criteria they keep their defaults.
							if (item.Criteria().Count > 0)
							{
								Criterion firstCriterion = item.Criteria()[0];
								item.Illuminance(firstCriterion.Illuminance());
								item.MinimumIlluminance(firstCriterion.MinimumIlluminance());
								item.MaximumIlluminance(firstCriterion.MaximumIlluminance());
								item.Uniformity(firstCriterion.Uniformity());
								item.UniformityRatio(firstCriterion.UniformityRatio());
								item.HeatmapPath(firstCriterion.HeatmapPath());
							}

							if (activity != null)
							{
								item.RequiredIlluminance(activity.RequiredLux);
								item.RequiredUniformity(activity.UniformityMin);
								item.ActivityName(activity.DisplayName);
								item.MaxGlare(activity.MaxUGR);
								item.IncludeGlare(activity.IncludeUGR);
								// Room compliance uses the average illuminance only; a uniformity
								// shortfall adds remarks but does not change IsCompliant.
								item.IsCompliant(item.Illuminance() >= activity.RequiredLux);
								List<string> remarks = new List<string>();
								bool luxSatisfied = item.Illuminance() >= activity.RequiredLux;
								bool uniformitySatisfied = item.Uniformity() >= activity.UniformityMin;
								if (!luxSatisfied)
								{
									// The deficit is a percentage of the requirement: 400 lux
									// against 500 gives (500 - 400) / 500 × 100 = 20.
									double luxDeficit = (activity.RequiredLux - item.Illuminance()) / activity.RequiredLux * 100.0;
									remarks.Add(Strings.lY() + item.Illuminance().ToString(Strings.br()) + Strings.nJ() + activity.RequiredLux + Strings.nj() + luxDeficit.ToString(Strings.br()) + Strings.lz());
									// This is skipped when there are no luminaires or the
									// illuminance is zero, which also avoids dividing by zero.
									if (item.LuminaireCount() > 0 && item.Illuminance() > 0.0)
									{
										double ratioLux = activity.RequiredLux / item.Illuminance();
										// Extra fittings are estimated as if illuminance scales
										// with count: 8 luminaires at 400 lux for 500 required
										// give a ratio of 1.25 and ceil(8 × 0.25) = 2.
										int recommendedLuminaires = (int)Math.Ceiling(item.LuminaireCount() * (ratioLux - 1.0));
										remarks.Add(Strings.MA() + recommendedLuminaires + Strings.Ma());
									}
								}
								if (!uniformitySatisfied)
								{
									remarks.Add(Strings.nK() + item.Uniformity().ToString(Strings.aP()) + Strings.nk() + activity.UniformityMin.ToString(Strings.aP()) + Strings.nL());
									remarks.Add(Strings.nl());
								}
								// Remarks are joined with a single separator; when both checks
								// pass, one remark naming the activity is written instead.
								if (remarks.Count > 0)
								{
									item.Remarks(string.Join(Strings.Gv(), remarks));
								}
								else
								{
									item.Remarks(Strings.nM() + activity.DisplayName);
								}
							}
							else
							{
								// Without an activity the defaults are 500 lux and 0.6 uniformity,
								// and compliance again uses illuminance only.
								item.RequiredIlluminance(500);
								item.RequiredUniformity(0.6);
								item.ActivityName(Strings.dR());
								item.IsCompliant(item.Illuminance() >= 500.0);
							}
							// Power density is set only for a positive area, which avoids dividing
							// by zero. Energy is computed regardless, with whatever area the item
							// holds.
							if (item.RoomArea() > 0.0)
							{
								item.PowerDensity(item.TotalPower() / item.RoomArea());
							}
							item.Energy(EnergyCalculator.Calculate(item.TotalPower(), item.RoomArea(), roomSettings));
							roomStopwatch.Stop();
							FileLogger.LogDuration(Strings.nm() + room.Name, roomStopwatch.Elapsed);
							reviewItems.Add(item);
							calculatedRooms.Add((room, item));
						}
						catch (Exception ex)
						{
							FileLogger.Error(Strings.Nt(), Strings.nN() + room.Name, ex);
							TaskDialog.Show(Strings.MG(), Strings.nn() + room.Name + Strings.kE() + ex.Message);
						}
					}
					// The plan and isometric view ids from every export, minus InvalidElementId
					// entries, are deleted after all rooms are calculated. This runs before the
					// empty-result check, so the views are removed even when every room failed.
					List<ElementId> temporaryViewIds = exportsByRoom.Values.SelectMany(r => new[]
					{
						r.PlanViewId(),
						r.IsometricViewId()
					}).Where(id => id != ElementId.InvalidElementId)
						.ToList();
					exporter.DeleteElements(temporaryViewIds);

					// No room produced a result, so no report is shown.
					if (reviewItems.Count == 0)
					{
						ToastWindow.Dismiss();
						FileLogger.Warning(Strings.Nt(), Strings.nO());
						TaskDialog.Show(Strings.MH(), Strings.Mh());
						FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.o());
						return Result.Failed;
					}

					toast?.SetMessage(Strings.MI());
					// A 400 ms pause leaves the last toast message visible before the toast is
					// closed.
					Thread.Sleep(400);
					ToastWindow.Dismiss();
					FileLogger.Info(Strings.Nt(), Strings.MJ() + reviewItems.Count + Strings.no());
					FileLogger.Debug(Strings.Nt(), Strings.nP());
					ReportWindow reportWindow = new ReportWindow(uiDocument, reviewItems);
					reportWindow.ShowDialog();
					// Colouring runs only on confirmation and receives only the rooms that
					// produced an item, paired with those items, plus the report's Store.
					if (reportWindow.IsConfirmed)
					{
						RoomColorizer.ColorRooms(document, uiDocument.ActiveView, calculatedRooms, reportWindow.Store);
					}
					stopwatch.Stop();
					FileLogger.LogDuration(Strings.np(), stopwatch.Elapsed);
					FileLogger.Info(Strings.Nt(), Strings.nQ());
					FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.n());
					FileLogger.WriteSection(null);
					return Result.Succeeded;
				}
				finally
				{
					// This closes the toast on every path out of the calculation block, including
					// early returns and exceptions.
					ToastWindow.Dismiss();
				}
			}
			catch (Exception ex)
			{
				stopwatch.Stop();
				ToastWindow.Dismiss();
				FileLogger.Fatal(Strings.Nt(), Strings.nq(), ex);
				FileLogger.LogValue(Strings.Nu(), Strings.NV(), Strings.o());
				FileLogger.WriteSection(null);
				message = ex.Message;
				TaskDialog.Show(Strings.P(), Strings.Mk() + ex.Message);
				return Result.Failed;
			}
		}
	}
}
