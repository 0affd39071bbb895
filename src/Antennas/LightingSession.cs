/*
 * Keeps one shared set of lighting inputs in static fields, so every caller in the process reads
 * and writes the same values. These are the rooms, per-room activity types and view selections
 * keyed by ElementId, a LightingCalculator and a scale. Setters store the given references as they
 * are.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RevitLightingPlugin.UI;
using System.Collections.Generic;

namespace Antennas
{
	static class LightingSession
	{
	
		private static List<Room> rooms;


		private static Dictionary<ElementId, RoomActivityType> activityTypes;

		private static LightingCalculator settings;


		/// <summary>
		/// Scale is 1.0 until SetScale is called; the other fields start null.
		/// </summary>
		private static double scale = 1.0;

		private static Dictionary<ElementId, RoomViewSelection> roomEntries;


		public static List<Room> GetRooms()
		{
			return rooms;
		}

		public static void SetRooms(List<Room> value)
		{
			rooms = value;
		}

		public static Dictionary<ElementId, RevitLightingPlugin.UI.RoomActivityType> GetActivityTypes()
		{
			return activityTypes;
		}

		public static void SetActivityTypes(Dictionary<ElementId, RevitLightingPlugin.UI.RoomActivityType> value)
		{
			activityTypes = value;
		}

		public static LightingCalculator GetSettings()
		{
			return settings;
		}

		public static void SetSettings(LightingCalculator value)
		{
			settings = value;
		}

		public static double GetScale()
		{
			return scale;
		}

		public static void SetScale(double value)
		{
			scale = value;
		}

		public static Dictionary<ElementId, RoomViewSelection> GetRoomEntries()
		{
			return roomEntries;
		}

		public static void SetRoomEntries(Dictionary<ElementId, RoomViewSelection> value)
		{
			roomEntries = value;
		}

		public static bool IsReady()
		{
			// Being ready needs a non-null, non-empty room list and non-null settings; activity
			// types, room entries and scale are not checked.
			return GetRooms() != null && GetRooms().Count > 0 && GetSettings() != null;
		}
	}
}
