using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace App.Folders
{
	/// <summary>
	/// Exports a plan image and an isometric image of each room into one folder. A view chosen by
	/// the user is exported as it is; without one, a temporary view is made for the room, and its id
	/// is reported so the caller can delete it afterwards.
	/// </summary>
	public class RoomImageExporter
	{
		private readonly Document document;
		private readonly string folder;

		public RoomImageExporter(Document document, string folder)
		{
			this.document = document;
			this.folder = folder;
			Directory.CreateDirectory(folder);
		}

		public ExportResult ExportRoomWithViews(Room room, ElementId planId, ElementId viewId)
		{
			ElementId temporaryPlanId = ElementId.InvalidElementId;
			ElementId temporaryViewId = ElementId.InvalidElementId;
			if (planId == null || viewId == null)
			{
				BoundingBoxXYZ box = room.get_BoundingBox(null);
				using (Transaction transaction = new Transaction(this.document, "Room views"))
				{
					transaction.Start();
					if (planId == null)
					{
						ViewPlan plan = ViewPlan.Create(this.document, GetViewFamilyTypeId(ViewFamily.FloorPlan), room.LevelId);
						plan.CropBox = box;
						plan.CropBoxActive = true;
						planId = temporaryPlanId = plan.Id;
					}
					if (viewId == null)
					{
						View3D view = View3D.CreateIsometric(this.document, GetViewFamilyTypeId(ViewFamily.ThreeDimensional));
						view.SetSectionBox(box);
						viewId = temporaryViewId = view.Id;
					}
					transaction.Commit();
				}
			}
			string planImagePath = ExportView(planId, "room" + room.Id.Value + "_plan");
			string isometricImagePath = ExportView(viewId, "room" + room.Id.Value + "_iso");
			return new ExportResult(planImagePath, isometricImagePath, temporaryPlanId, temporaryViewId);
		}

		public void DeleteElements(List<ElementId> ids)
		{
			if (ids.Count == 0)
			{
				return;
			}
			using (Transaction transaction = new Transaction(this.document, "Delete room views"))
			{
				transaction.Start();
				this.document.Delete(ids);
				transaction.Commit();
			}
		}

		private ElementId GetViewFamilyTypeId(ViewFamily family)
		{
			return new FilteredElementCollector(this.document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
				.First(t => t.ViewFamily == family).Id;
		}

		/// <summary>
		/// The export names its file after the prefix and the view, so the newest file that starts
		/// with the prefix is the one just written.
		/// </summary>
		private string ExportView(ElementId id, string prefix)
		{
			ImageExportOptions options = new ImageExportOptions
			{
				FilePath = Path.Combine(this.folder, prefix),
				ZoomType = ZoomFitType.FitToPage,
				PixelSize = 1024,
				ExportRange = ExportRange.SetOfViews,
				HLRandWFViewsFileType = ImageFileType.PNG,
				ImageResolution = ImageResolution.DPI_150
			};
			options.SetViewsAndSheets(new List<ElementId> { id });
			this.document.ExportImage(options);
			return Directory.GetFiles(this.folder, prefix + "*").OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
		}
	}

	public class ExportResult
	{
		private readonly string planImagePath;
		private readonly string isometricImagePath;
		private readonly ElementId planViewId;
		private readonly ElementId isometricViewId;

		public ExportResult(string planImagePath, string isometricImagePath, ElementId planViewId, ElementId isometricViewId)
		{
			this.planImagePath = planImagePath;
			this.isometricImagePath = isometricImagePath;
			this.planViewId = planViewId;
			this.isometricViewId = isometricViewId;
		}

		public string PlanImagePath() { return this.planImagePath; }

		public string IsometricImagePath() { return this.isometricImagePath; }

		/// <summary>
		/// The temporary plan made for the room, or InvalidElementId when a given view was used.
		/// </summary>
		public ElementId PlanViewId() { return this.planViewId; }

		public ElementId IsometricViewId() { return this.isometricViewId; }
	}
}
