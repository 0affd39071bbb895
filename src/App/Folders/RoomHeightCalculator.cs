using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace App.Folders
{
	public static class RoomHeightCalculator
	{
		/// <summary>
		/// Height of the room's bounding box, converted from feet to metres; 0 when the room has no
		/// bounding box (for example an unplaced room).
		/// </summary>
		public static double GetRoomHeightMeters(Room room)
		{
			BoundingBoxXYZ box = room.get_BoundingBox(null);
			if (box == null)
			{
				return 0.0;
			}
			return (box.Max.Z - box.Min.Z) * 0.3048;
		}
	}
}
