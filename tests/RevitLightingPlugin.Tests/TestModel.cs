/*
 * Creates throwaway test data: a unique temp folder, IES photometry files written into it, and
 * rooms, lighting fixture types and placed fixtures added to a Document. Rooms are Side feet
 * square and start at a given X, so callers can place several side by side by passing different
 * minX values.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RevitLightingPlugin.Tests
{
    /// <summary>
    /// Builds stand-in models: 3 x 3 m rooms (3 x 3 grid cells at 1 m) of 10 ft height, and
    /// fixtures whose top (the light origin) is at 9 ft.
    /// </summary>
    internal static class TestModel
    {
        public const double FeetPerMetre = 3.28084;
        /// <summary>
        /// Three metres in feet, about 9.84 ft, used as both room width and depth.
        /// </summary>
        public const double Side = 3 * FeetPerMetre;
        public const double RoomHeight = 10.0;
        public const double FixtureTop = 9.0;

        public static string NewFolder()
        {
            // A GUID in N format gives a name without hyphens, so each call gets its own folder.
            string folder = Path.Combine(Path.GetTempPath(), "rlp-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>An IES profile of 4000 lm and 40 W, a 0.6 m square source, one horizontal plane.</summary>
        public static string WriteIes(string folder, string name, string verticalAngles, string candela)
        {
            string path = Path.Combine(folder, name);
            // The photometry line needs the vertical angle count, so it must match the number of
            // candela values supplied; for example "0 45 90" gives 3.
            int count = verticalAngles.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            File.WriteAllText(path, string.Join("\n",
                "IESNA:LM-63-2002", "[MANUFAC] Acme", "[MODELKEY] A-1", "[TILT] NONE", "",
                "1 4000 1 " + count + " 1 1 2 0.6 0.6 0 1 1 40", verticalAngles, "0", candela, ""));
            return path;
        }

        public static Room AddRoom(Document doc, Level level, string number, double minX)
        {
            // The box rises RoomHeight from the level elevation, so on a level at 0 it spans 0 to
            // 10 ft.
            var box = new BoundingBoxXYZ { Min = new XYZ(minX, 0, level.Elevation), Max = new XYZ(minX + Side, Side, level.Elevation + RoomHeight) };
            var room = new Room(level, "Room " + number, number, box);
            doc.AddElement(room);
            return room;
        }

        public static FamilySymbol AddType(Document doc, string family, string name, params Parameter[] parameters)
        {
            // Every type goes in the lighting fixtures category, whatever the family name.
            var symbol = new FamilySymbol(new Family(family, BuiltInCategory.OST_LightingFixtures), name);
            foreach (Parameter parameter in parameters) symbol.AddParameter(parameter);
            doc.AddElement(symbol);
            return symbol;
        }

        public static FamilyInstance AddFixture(Document doc, FamilySymbol type, double x, double y, Room room = null)
        {
            // The box is 1 ft square around (x, y) and 0.3 ft deep, with its top at FixtureTop;
            // the location point sits at its bottom, 8.7 ft.
            var box = new BoundingBoxXYZ { Min = new XYZ(x - 0.5, y - 0.5, FixtureTop - 0.3), Max = new XYZ(x + 0.5, y + 0.5, FixtureTop) };
            var fixture = new FamilyInstance(type, new XYZ(x, y, FixtureTop - 0.3), box) { Room = room };
            doc.AddElement(fixture);
            return fixture;
        }
    }
}
