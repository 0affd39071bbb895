/*
 * Runs a Revit add-in from a console program. It builds a small model, reads the manifest to load
 * the add-in assembly and create its application class, and calls OnStartup with a host whose
 * ribbon the add-in fills. Each requested button name is then looked up among the registered push
 * buttons, and the command class the button records is created and run against the shared model
 * with the plan as the active view. The exit code is 1 when startup throws, or when any button is
 * missing, disabled, failed or throws; otherwise it is 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Does Revit's part for the add-in, and no more: builds a small model in the Revit stand-in,
    /// loads the add-in from its manifest, then runs the ribbon buttons named on the command line
    /// (default: the lighting calculation) with the model as the active document.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Model lengths are in feet, so metres are multiplied by this factor: 1 / 0.3048 is about
        /// 3.2808, so the 6 m office becomes about 19.69 ft wide.
        /// </summary>
        private const double FeetPerMetre = 1 / 0.3048;

        public static int Main(string[] args)
        {
            // Any argument replaces the default entirely. Each name must equal a button's Name
            // exactly, case included, and the names run in the order given.
            string[] buttons = args.Length > 0 ? args : new[] { "LightingCalculationCommand" };
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Document document = BuildModel(folder, out View plan);

            // The manifest must have an AddIn element with Assembly and FullClassName children.
            // The assembly path is combined with the program folder, so a relative name resolves
            // beside the program.
            XElement addIn = XDocument.Load(Path.Combine(folder, "RevitLightingPlugin.addin")).Root.Element("AddIn");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value));
            // When the class name is not found, CreateInstance gives null, and the OnStartup call
            // below then throws inside the try and is reported as stopped.
            IExternalApplication application = (IExternalApplication)assembly.CreateInstance(addIn.Element("FullClassName").Value);
            UIControlledApplication host = new UIControlledApplication();
            try
            {
                Console.WriteLine("OnStartup: " + application.OnStartup(host));
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnStartup stopped: " + ex.GetType().Name + ": " + ex.Message);
                // Returning here skips every button and OnShutdown.
                return 1;
            }

            int status = 0;
            foreach (string name in buttons)
            {
                // Searches all panels in order and takes the first push button with that name;
                // OfType skips other kinds of ribbon item.
                PushButton button = host.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().FirstOrDefault(b => b.Name == name);
                if (button == null || !button.Enabled)
                {
                    Console.WriteLine(name + ": " + (button == null ? "no such button" : "button disabled"));
                    status = 1;
                    continue;
                }
                // Each name gets a new command instance, created from the assembly path and class
                // the button records rather than from the manifest.
                IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
                // Each command gets fresh UI wrappers around the same Document, so elements one
                // command adds stay visible to the next.
                ExternalCommandData data = new ExternalCommandData(new UIApplication(new UIDocument(document) { ActiveView = plan }));
                string message = string.Empty;
                try
                {
                    // The element set is empty and message starts empty; a command may fill
                    // message through the ref, and it is printed in parentheses when not empty.
                    Result result = command.Execute(data, ref message, new ElementSet());
                    Console.WriteLine(name + ": " + result + (string.IsNullOrEmpty(message) ? string.Empty : " (" + message + ")"));
                    if (result == Result.Failed) status = 1;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(name + " stopped: " + ex.GetType().Name + ": " + ex.Message);
                    status = 1;
                }
            }
            // OnShutdown runs after all buttons, whatever their results. It is outside any try, so
            // an exception here ends the program.
            application.OnShutdown(host);
            return status;
        }

        /// <summary>
        /// One level, two rooms (6 x 4 x 3 m and 3 x 3 x 3 m), fixtures of two types (one naming the IES
        /// file beside this program, one with flux and power only), a plan view and a 3D view.
        /// </summary>
        private static Document BuildModel(string folder, out View plan)
        {
            Document document = new Document("Example", Path.Combine(folder, "Example.rvt"));
            Level level = new Level("Level 1", 0.0);
            // The office spans x 0 to 6 m and the meeting room x 7 to 10 m, which leaves a 1 m
            // gap; both start at y 0.
            Room office = AddRoom(document, level, "Office", "101", 0, 6, 4);
            Room meeting = AddRoom(document, level, "Meeting", "102", 7, 3, 3);

            FamilySymbol downlight = new FamilySymbol(new Family("Downlight", BuiltInCategory.OST_LightingFixtures), "DL 600");
            downlight.AddParameter(new Parameter("IES File", Path.Combine(folder, "downlight.ies")));
            FamilySymbol panel = new FamilySymbol(new Family("Panel", BuiltInCategory.OST_LightingFixtures), "Panel 600");
            panel.AddParameter(new Parameter("FLUX", 3600.0));
            panel.AddParameter(new Parameter("POWER", 36.0));
            // Places four downlights at (1.5, 1), (1.5, 3), (4.5, 1) and (4.5, 3) m: each is 1.5 m
            // from the office's short walls and 1 m from its long walls.
            foreach (double x in new[] { 1.5, 4.5 })
            {
                foreach (double y in new[] { 1.0, 3.0 })
                {
                    AddFixture(document, downlight, office, x, y);
                }
            }
            // At (8.5, 1.5) m the panel sits at the centre of the 3 x 3 m meeting room.
            AddFixture(document, panel, meeting, 8.5, 1.5);

            // One view family type of each kind is added so that lookups by ViewFamily, such as
            // RoomImageExporter's, find one.
            document.AddElement(new ViewFamilyType("Floor Plan", ViewFamily.FloorPlan));
            document.AddElement(new ViewFamilyType("3D View", ViewFamily.ThreeDimensional));
            plan = new ViewPlan(level, "Level 1");
            document.AddElement(plan);
            document.AddElement(new View3D("{3D}"));
            return document;
        }

        private static Room AddRoom(Document document, Level level, string name, string number, double x, double width, double depth)
        {
            // Each room is a box 3 m high from the floor. For the meeting room, Min x is 7 m
            // (about 22.97 ft) and Max x is 10 m (about 32.81 ft).
            Room room = new Room(level, name, number, new BoundingBoxXYZ
            {
                Min = new XYZ(x * FeetPerMetre, 0, 0),
                Max = new XYZ((x + width) * FeetPerMetre, depth * FeetPerMetre, 3 * FeetPerMetre)
            });
            document.AddElement(room);
            return room;
        }

        private static void AddFixture(Document document, FamilySymbol symbol, Room room, double x, double y)
        {
            // Fixtures hang at 2.9 m, 0.1 m under the 3 m room top, and are tied to their room
            // explicitly rather than by position.
            document.AddElement(new FamilyInstance(symbol, new XYZ(x * FeetPerMetre, y * FeetPerMetre, 2.9 * FeetPerMetre)) { Room = room });
        }
    }
}
