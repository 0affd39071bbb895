/*
 * Estimates work-plane illuminance, uniformity, glare and a compliance verdict for a Revit room
 * from the lighting fixtures found inside it. CalculateRoomWithParameters finds the fixtures and
 * reads flux and power for each from a located photometric file or from type parameters. It then
 * runs SimulateIlluminanceGrid, which sums inverse-square direct light over a grid and adds
 * indirect light from a radiosity solve or from a room-index factor. That simulation leaves
 * mounting height, glare results and wall samples in instance fields, which the caller copies
 * right after. Photometric profiles are cached per fixture type, and several folder searches
 * resolve file names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Antennas;
using RevitLightingPlugin.Models;

namespace App.Folders
{
    /// <summary>
    /// Analyseur de performance lumineuse (fichiers IES)
    /// </summary>
    public class RoomLightingCalculator
    {
        /// <summary>
        /// Tag passed to every FileLogger call in this class; LogInfo writes its diagnostic lines
        /// straight to LogFile instead.
        /// </summary>
        private const string LogCategory = "LightingAnalyzer";

        /// <summary>
        /// SimulateIlluminanceGrid writes _mountingHeight, _glareRating, _glareNote and
        /// _surfaceSamples, and CalculateRoomWithParameters reads them back afterwards. Each
        /// instance must therefore analyse one room at a time.
        /// </summary>
        private readonly Document _doc;
        private double _mountingHeight; // Hauteur moyenne des luminaires au-dessus du sol (m)
        private double? _glareRating; // UGR maximal calculé
        /// <summary>
        /// Reason why no glare rating is available. It is reset to null at the start of each
        /// simulation and stays null when CalculateGlare produces a rating without error.
        /// </summary>
        private string _glareNote;
        private const double IndirectRatio = 1.2;
        /// <summary>
        /// Replaced by a new list at the start of each simulation rather than cleared, and refilled
        /// only when radiosity produced patches; otherwise it stays empty.
        /// </summary>
        private List<SampleMetrics> _surfaceSamples = new List<SampleMetrics>();
        /// <summary>
        /// Maps a fixture type id to its loaded photometric profile. It is filled lazily by
        /// GetTypeInfo and never cleared, so a profile is read at most once per type for the life
        /// of this instance, even when no file was found.
        /// </summary>
        private readonly Dictionary<ElementId, LuminaireTypeInfo> _typeCache = new Dictionary<ElementId, LuminaireTypeInfo>();

        public RoomLightingCalculator(Document doc)
        {
            _doc = doc;
            // The flag is static, so only the first successful construction in the process
            // truncates the log and starts a session header; later instances append. If the write
            // throws, the flag stays false and the next construction tries again.
            if (!_isLogInitialized)
            {
                // Réinitialisation du fichier de log
                try { File.WriteAllText(LogFile, $"=== NOUVELLE SESSION D'ANALYSE {DateTime.Now:yyyy-MM-dd HH:mm:ss} ==={Environment.NewLine}"); _isLogInitialized = true; } catch { }
            }
        }

        /// <summary>
        /// Shared by all instances in the process, together with LogFile below.
        /// </summary>
        private static bool _isLogInitialized = false;
        /// <summary>
        /// Fixed file name in the current user's temporary folder, resolved once when the class is
        /// first used.
        /// </summary>
        private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "RevitIES_Log.txt");

        /// <summary>
        /// Any IO error is swallowed, so a locked or missing log file does not interrupt an
        /// analysis.
        /// </summary>
        private void LogInfo(string message)
        {
            try { File.AppendAllText(LogFile, $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}"); } catch { }
        }

        /// <summary>
        /// Analyser un local avec les paramètres par défaut
        /// </summary>
        public LightingSummary CalculateRoom(Room room)
        {
            LightingCalculator def = new LightingCalculator();
            // The PrimaryHeight of a default-constructed LightingCalculator is passed as
            // workPlaneHeight.
            return this.CalculateRoomWithParameters(room, def, def.PrimaryHeight);
        }

        /// <summary>
        /// Analyser un local pour vérifier la conformité d'éclairage
        /// </summary>
        public LightingSummary CalculateRoomWithParameters(Room room, LightingCalculator parameters, double workPlaneHeight)
        {
            FileLogger.Debug(LogCategory, $"--- ANALYSE CYMELOR DU LOCAL: {room.Name} (Lux Cible: {workPlaneHeight:0.#}) ---");

            // LightingSummary is filled through setter-style method calls; fields not set here
            // keep whatever default that type gives them.
            var result = new LightingSummary();
            result.RoomName(room.Name);
            result.RoomNumber(room.Number);
            result.WorkPlaneHeight(workPlaneHeight);

            // ROOM_AREA is read in Revit's internal square feet, and 0.092903 converts it to
            // square metres, e.g. 100 sq ft gives 9.29 m². Without a value RoomArea is left unset,
            // which later decides whether the flux-based estimate can run.
            var areaParam = room.get_Parameter(BuiltInParameter.ROOM_AREA);
            if (areaParam != null && areaParam.HasValue)
            {
                result.RoomArea(areaParam.AsDouble() * 0.092903); // sq ft → m²
            }

            // Trouver les luminaires dans la pièce
            var lights = FindLightsInRoom(room);
            // The count is stored before the early return, so a room without fixtures still
            // reports 0.
            result.LuminaireCount(lights.Count);

            FileLogger.Info(LogCategory, $"Résultat: {lights.Count} luminaires trouvés dans le local '{room.Name}");

            // This path returns before any simulation, so MountingHeight, GlareRating, GlareNote
            // and Samples are never set on this result.
            if (lights.Count == 0)
            {
                FileLogger.Warning(LogCategory, "AVERTISSEMENT: 0 luminaire trouvé pour " + room.Name);
                result.AverageIlluminance(0);
                result.UniformityRatio(0);
                result.TotalPower(0);
                result.IsCompliant(false);
                result.ComplianceStatus("AUCUN LUMINAIRE");
                result.MeasurePoints(new List<PointPair>());
                return result;
            }

            // Extraire les infos des luminaires
            result.Luminaires(new List<LuminaireInfo>());
            // totalFlux is used only by the fallback estimate when the grid yields no point;
            // totalPower is reported as is.
            double totalFlux = 0;
            double totalPower = 0;
            foreach (var fi in lights)
            {
                // result.Luminaires() keeps the same order and length as lights.
                // SimulateIlluminanceGrid and ComputePatchEmissions pair lights[k] with luminaires[k] by
                // index, so both lists must stay aligned.
                var lum = ExtractLuminaireInfo(fi);
                result.Luminaires().Add(lum);
                totalFlux += lum.FluxLumineux;
                totalPower += lum.Puissance;
            }
            // Stored before the simulation, so it is present even if no grid point is computed.
            result.TotalPower(totalPower);

            FileLogger.Debug(LogCategory, $"Flux total: {totalFlux:F0} lm, Puissance totale: {totalPower:F0} W");

            // GridSpacing and workPlaneHeight are taken in metres and multiplied by 3.28084 to
            // reach Revit's feet coordinates, e.g. 0.5 m gives 1.64 ft and 0.8 m gives 2.62 ft.
            double gridSpacing = parameters.GridSpacing * 3.28084;
            double workPlaneOffset = workPlaneHeight * 3.28084;

            FileLogger.Debug(LogCategory, "Démarrage de la simulation d'éclairement");
            var stopwatch = Stopwatch.StartNew();
            // The list handed over is the same result.Luminaires() list filled above, so its
            // indices match those of lights.
            result.MeasurePoints(SimulateIlluminanceGrid(room, lights, result.Luminaires(), gridSpacing, workPlaneOffset, parameters));
            FileLogger.Debug(LogCategory, $"Simulation terminée: {result.MeasurePoints().Count} points en {stopwatch.ElapsedMilliseconds} ms");

            // These fields are side effects of SimulateIlluminanceGrid, so they have to be read
            // after the call above. _mountingHeight stays 0 when no kept grid point gave a
            // luminaire height.
            result.MountingHeight(_mountingHeight);
            result.GlareRating(_glareRating);
            result.GlareNote(_glareNote);
            result.Samples(_surfaceSamples);

            // Statistics come from the grid points returned above, in lux, with each point
            // weighted equally.
            if (result.MeasurePoints().Count > 0)
            {
                result.AverageIlluminance(result.MeasurePoints().Average(p => p.Lux()));
                result.MinimumIlluminance(result.MeasurePoints().Min(p => p.Lux()));
                result.MaximumIlluminance(result.MeasurePoints().Max(p => p.Lux()));
                // Uo is the minimum divided by the average, using the values stored just above.
                // Example: 300 / 500 = 0.6. Points that no luminaire lights give 0.
                result.UniformityRatio(result.AverageIlluminance() > 0 ? result.MinimumIlluminance() / result.AverageIlluminance() : 0);
                // gridSpacing is passed in feet because point X and Y are stored in feet, so the
                // neighbour radius and the coordinates share a unit.
                result.LocalUniformity(CalculateLocalUniformity(result.MeasurePoints(), gridSpacing));

                FileLogger.Info(LogCategory, $"Eclairement moyen: {result.AverageIlluminance():F0} lx, min: {result.MinimumIlluminance():F0} lx, max: {result.MaximumIlluminance():F0} lx, Uo: {result.UniformityRatio():F2}, Ud: {result.LocalUniformity():F2}");
            }
            else
            {
                // Estimation simplifiée si aucun point n'a pu être calculé
                if (result.RoomArea() > 0)
                {
                    // Fallback when no grid point lies inside the room or the room has no bounding
                    // box. It needs a positive area, otherwise AverageIlluminance stays unset.
                    result.AverageIlluminance(EstimateAverageLux(totalFlux, result.RoomArea()));
                }
                // Fixed placeholder ratios, not measured values.
                result.UniformityRatio(0.7);
                result.LocalUniformity(0.7);
            }

            // Only the average illuminance decides compliance; uniformity and glare play no part.
            // An average of 499.9 lx gives NON CONFORME.
            result.IsCompliant(result.AverageIlluminance() >= 500);
            result.ComplianceStatus(result.IsCompliant() ? "CONFORME" : "NON CONFORME");

            FileLogger.Debug(LogCategory, "Analyse terminée pour " + room.Name);
            return result;
        }

        /// <summary>
        /// Calcul de l'éclairement sur une grille du plan de travail (direct + indirect)
        /// </summary>
        private List<PointPair> SimulateIlluminanceGrid(Room room, List<FamilyInstance> lights, List<LuminaireInfo> luminaires, double gridSpacing, double workPlaneOffset, LightingCalculator parameters)
        {
            var points = new List<PointPair>();
            // All side-effect fields are reset first so results from an earlier room cannot leak
            // into this one, including when the method returns early just below.
            _mountingHeight = 0;
            _glareRating = null;
            _glareNote = null;
            _surfaceSamples = new List<SampleMetrics>();

            var roomBb = room.get_BoundingBox(null);
            // Without a room bounding box no grid can be built; the empty list sends the caller to
            // its estimate branch.
            if (roomBb == null) return points;

            // EffectiveFactor scales direct light at each grid point and the radiosity emissions
            // below.
            double maintenanceFactor = parameters.EffectiveFactor();
            FileLogger.Info(LogCategory, $"Facteur de maintenance appliqué: {maintenanceFactor:F2}");

            // Radiosité (réflexions des parois) si activée
            List<SurfacePatch> patches = null;
            // Order matters here: patches are built from the room box, each patch gets its direct
            // irradiance as emission, then form factors are built and the system is solved. Any
            // exception in these steps is caught and falls back to the indirect factor.
            if (parameters.UseRadiosity)
            {
                try
                {
                    var sw = Stopwatch.StartNew();
                    var solver = new RadiosityCalculator(42);
                    patches = solver.CreatePatches(roomBb, parameters.PatchSize, parameters);
                    ComputePatchEmissions(patches, lights, luminaires, maintenanceFactor);
                    // sw keeps running across the stages, so the logged time of each stage is the
                    // difference between two readings.
                    long emissionMs = sw.ElapsedMilliseconds;
                    double[,] formFactors = solver.BuildFormFactors(patches);
                    long formFactorMs = sw.ElapsedMilliseconds;
                    solver.SolveRadiosity(patches, formFactors);

                    FileLogger.Debug(LogCategory, $"Radiosité: {patches.Count} patchs (taille {parameters.PatchSize:F2} m), émission {emissionMs} ms, facteurs de forme {formFactorMs - emissionMs} ms, résolution {sw.ElapsedMilliseconds - formFactorMs} ms");
                }
                catch (Exception ex)
                {
                    // Setting patches to null makes every later step, including glare and wall
                    // samples, behave as if radiosity had not been requested.
                    FileLogger.Warning(LogCategory, "Radiosité impossible, repli sur le facteur indirect: " + ex.Message);
                    patches = null;
                }
            }

            // The indirect factor applies only when radiosity was requested (UseRadiosity) but
            // produced no patches. When UseRadiosity is false, there is no indirect light at all.
            double indirectFactor = parameters.UseRadiosity && patches == null ? CalculateIndirectFactor(room, parameters) : 0;

            // Diagnostic dump of the room box, work-plane height, grid spacing and margin, each in
            // feet and metres; it does not affect the results.
            LogInfo(string.Empty);
            LogInfo("========================================");
            LogInfo("DIAGNOSTIC GRILLE - Local: " + room.Name);
            LogInfo("========================================");
            LogInfo($"BBox Min: X={roomBb.Min.X:F2}ft ({roomBb.Min.X * 0.3048:F2}m), Y={roomBb.Min.Y:F2}ft ({roomBb.Min.Y * 0.3048:F2}m), Z={roomBb.Min.Z:F2}ft ({roomBb.Min.Z * 0.3048:F2}m)");
            LogInfo($"BBox Max: X={roomBb.Max.X:F2}ft ({roomBb.Max.X * 0.3048:F2}m), Y={roomBb.Max.Y:F2}ft ({roomBb.Max.Y * 0.3048:F2}m), Z={roomBb.Max.Z:F2}ft ({roomBb.Max.Z * 0.3048:F2}m)");
            LogInfo($"Dimensions: {(roomBb.Max.X - roomBb.Min.X) * 0.3048:F2}m x {(roomBb.Max.Y - roomBb.Min.Y) * 0.3048:F2}m x {(roomBb.Max.Z - roomBb.Min.Z) * 0.3048:F2}m");
            LogInfo($"Plan de travail: Z sol {roomBb.Min.Z:F2}ft + {workPlaneOffset:F2}ft = {roomBb.Min.Z + workPlaneOffset:F2}ft ({(roomBb.Min.Z + workPlaneOffset) * 0.3048:F2}m)");
            LogInfo($"Pas de grille: {gridSpacing:F2}ft ({gridSpacing * 0.3048:F2}m)");

            // WallMargin is taken in metres as the margin kept from each wall.
            double wallOffset = parameters.WallMargin * 3.28084;
            LogInfo($"Marge aux murs: {wallOffset:F2}ft ({parameters.WallMargin:F2}m)");
            LogInfo($"Nombre de luminaires: {lights.Count}");
            LogInfo(string.Empty);

            // Grille centrée dans le local, en retrait des murs
            double usableWidth = Math.Max(gridSpacing, roomBb.Max.X - roomBb.Min.X - 2 * wallOffset);
            // Math.Max keeps at least one grid spacing of usable length when the two wall margins
            // are larger than the room side.
            double usableLength = Math.Max(gridSpacing, roomBb.Max.Y - roomBb.Min.Y - 2 * wallOffset);
            // The point count is the usable length divided by the spacing, rounded up; subtracting
            // 1e-6 stops an exact multiple from gaining an extra point through rounding. Example:
            // a 6 m side with a 0.5 m margin leaves 5 m, and 1 m spacing gives 5 points.
            int countX = Math.Max(1, (int)Math.Ceiling(usableWidth / gridSpacing - 1e-6));
            int countY = Math.Max(1, (int)Math.Ceiling(usableLength / gridSpacing - 1e-6));
            // The actual step is recomputed so points fill the usable length evenly; it is never
            // larger than the requested spacing.
            double stepX = usableWidth / countX;
            double stepY = usableLength / countY;
            // Points sit at cell centres, half a step in from the usable edge. In the 5 m example
            // the points fall at -2, -1, 0, 1 and 2 m from the room centre.
            double startX = (roomBb.Min.X + roomBb.Max.X) / 2.0 - usableWidth / 2.0 + stepX / 2.0;
            double startY = (roomBb.Min.Y + roomBb.Max.Y) / 2.0 - usableLength / 2.0 + stepY / 2.0;

            LogInfo($"Grille: {countX} x {countY} points, pas {stepX * 0.3048:F2}m x {stepY * 0.3048:F2}m");

            // This loop only logs each fixture's top height: the bounding box top, else the
            // location Z, else 0. Nothing here feeds the calculation.
            for (int n = 0; n < lights.Count; n++)
            {
                var fi = lights[n];
                XYZ location = (fi.Location as LocationPoint)?.Point;
                var fiBb = fi.get_BoundingBox(null);
                double top = fiBb != null ? fiBb.Max.Z : location?.Z ?? 0;
                LogInfo($"Luminaire {n + 1:D2}: X={location?.X:F2}ft ({(location?.X ?? 0) * 0.3048:F2}m), Y={location?.Y:F2}ft ({(location?.Y ?? 0) * 0.3048:F2}m), Haut={top:F2}ft ({top * 0.3048:F2}m), au-dessus du plan: {(top - roomBb.Min.Z - workPlaneOffset) * 0.3048:F2}m");
            }
            LogInfo(string.Empty);
            LogInfo("Calcul des points de la grille...");

            // Filled only while the first kept grid point is computed, giving one entry per
            // fixture that has both a location and a bounding box. Each entry is the box top above
            // the room floor, in metres.
            var mountingHeights = new List<double>();
            for (int ix = 0; ix < countX; ix++)
            {
                double xPos = startX + ix * stepX;
                for (int iy = 0; iy < countY; iy++)
                {
                    double yPos = startY + iy * stepY;
                    XYZ planePoint = new XYZ(xPos, yPos, roomBb.Min.Z + workPlaneOffset);
                    // Grid points outside the room outline, as in L-shaped rooms, are dropped.
                    // IsPointInRoom keeps a point when the Revit check throws.
                    if (!IsPointInRoom(room, planePoint)) continue;

                    // Direct illuminance at this point, summed over all fixtures in lux before the
                    // maintenance factor.
                    double pointLux = 0.0;
                    for (int k = 0; k < lights.Count; k++)
                    {
                        var fi = lights[k];
                        // luminaires[k] belongs to lights[k]; the two lists were filled in the
                        // same loop.
                        var info = luminaires[k];
                        XYZ source = (fi.Location as LocationPoint)?.Point;
                        // A fixture without a point location contributes nothing to any grid
                        // point.
                        if (source == null) continue;

                        // Only the first fixture at the first kept point produces the detailed
                        // trace. If that fixture has no location, no trace is written.
                        bool firstSample = k == 0 && points.Count == 0;
                        var fiBb = fi.get_BoundingBox(null);
                        if (fiBb != null)
                        {
                            // The light origin replaces the location's Z, at the end of this
                            // block, with a height from a fixture parameter or from the bounding
                            // box.
                            double originZ = CalculateLightOriginZ(fi, fiBb, firstSample);
                            if (points.Count == 0)
                            {
                                mountingHeights.Add((fiBb.Max.Z - roomBb.Min.Z) * 0.3048);
                            }

                            if (firstSample)
                            {
                                XYZ locationPoint = (fi.Location as LocationPoint)?.Point;
                                double horizontal = Math.Sqrt(Math.Pow(source.X - xPos, 2) + Math.Pow(source.Y - yPos, 2));
                                double fixtureHeight = fiBb.Max.Z - fiBb.Min.Z;

                                LogInfo(string.Empty);
                                LogInfo("--- Premier point / premier luminaire ---");
                                LogInfo($"Point: X={xPos:F2}ft ({xPos * 0.3048:F2}m), Y={yPos:F2}ft ({yPos * 0.3048:F2}m)");
                                LogInfo($"Luminaire: X={locationPoint?.X:F2}ft ({(locationPoint?.X ?? 0) * 0.3048:F2}m), Y={locationPoint?.Y:F2}ft ({(locationPoint?.Y ?? 0) * 0.3048:F2}m), Z={locationPoint?.Z:F2}ft ({(locationPoint?.Z ?? 0) * 0.3048:F2}m)");
                                LogInfo($"BBox luminaire: Min.Z={fiBb.Min.Z:F2}ft ({fiBb.Min.Z * 0.3048:F2}m), Max.Z={fiBb.Max.Z:F2}ft ({fiBb.Max.Z * 0.3048:F2}m), hauteur={fixtureHeight:F2}ft ({fixtureHeight * 0.3048:F2}m)");
                                LogInfo($"Origine lumineuse retenue: {originZ:F2}ft ({originZ * 0.3048:F2}m)");
                                LogInfo($"Plan de travail: Z={planePoint.Z:F2}ft ({planePoint.Z * 0.3048:F2}m)");
                                LogInfo($"Ecart vertical: {Math.Abs(originZ - planePoint.Z):F2}ft = {Math.Abs(originZ - planePoint.Z) * 0.3048:F2}m");
                                LogInfo($"Distance horizontale: {horizontal:F2}ft = {horizontal * 0.3048:F2}m");
                                LogInfo($"LocationPoint Z={locationPoint?.Z:F2}ft, origine Z={originZ:F2}ft, écart {Math.Abs((locationPoint?.Z ?? 0) - originZ):F2}ft = {Math.Abs((locationPoint?.Z ?? 0) - originZ) * 0.3048:F2}m");
                                LogInfo(string.Empty);
                            }

                            // Only Z changes; X and Y stay at the fixture's location point.
                            source = new XYZ(source.X, source.Y, originZ);
                        }
                        else if (firstSample)
                        {
                            // Without a bounding box the location point itself, including its Z,
                            // is used as the light origin.
                            LogInfo("Luminaire sans bounding box: LocationPoint utilisé comme origine");
                        }

                        double distanceFt = source.DistanceTo(planePoint);
                        double distanceM = distanceFt * 0.3048;
                        // The distance is clamped to 3 cm so a point almost at the source cannot
                        // divide by zero; 0.01 m is treated as 0.03 m, giving a 1/0.0009 factor.
                        if (distanceM < 0.03) distanceM = 0.03;

                        XYZ direction = (planePoint - source).Normalize();
                        // Vers "en bas" = (0, 0, -1)
                        double cosIncidence = -direction.Z;
                        // cosIncidence is the cosine between straight down and the ray toward the
                        // point. Rays that run horizontally or upward, from a source at or below
                        // the work plane, add nothing.
                        if (cosIncidence <= 0) continue;

                        // Theta is the angle from the downward vertical in degrees, clamped so
                        // rounding cannot push Acos past ±1. Example: a source 2 m above and 2 m
                        // to the side gives cos 0.707 and 45°. At 1000 cd the point receives 1000
                        // × 0.707 / 8 ≈ 88 lx, since d² = 8 m².
                        double theta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosIncidence))) * (180.0 / Math.PI);

                        if (firstSample)
                        {
                            LogInfo($"Distance 3D: {distanceFt:F2}ft = {distanceM:F2}m");
                            LogInfo($"Angle vertical: {theta:F1}° (0° = verticale vers le bas)");
                            LogInfo($"Cosinus incidence: {cosIncidence:F2}");
                        }

                        // E = I(theta) * cos / d²
                        pointLux += GetLuminaireIntensity(fi, info, theta) * cosIncidence / (distanceM * distanceM);
                    }

                    // The unscaled direct value is kept only for the first-point log.
                    double directLux = pointLux;
                    // The maintenance factor applies to direct light before the indirect part is
                    // added.
                    pointLux *= maintenanceFactor;

                    double indirectLux;
                    if (patches != null)
                    {
                        // Radiosity irradiance is scaled by 0.855 here and not by the maintenance
                        // factor again, because patch emissions already include it.
                        indirectLux = RadiosityCalculator.ComputeIrradiance(planePoint, patches) * 0.855;
                    }
                    else
                    {
                        // The factor path scales the maintained direct value, e.g. 400 lx with a
                        // factor of 0.12 adds 48 lx, for a total of 448 lx.
                        indirectLux = pointLux * indirectFactor;
                    }
                    pointLux += indirectLux;

                    // Summary trace for the first kept point only.
                    if (points.Count == 0)
                    {
                        LogInfo(string.Empty);
                        LogInfo("--- Bilan du premier point (" + room.Name + ") ---");
                        LogInfo($"Point: X={xPos:F2}ft ({xPos * 0.3048:F2}m), Y={yPos:F2}ft ({yPos * 0.3048:F2}m), Z={planePoint.Z:F2}ft ({planePoint.Z * 0.3048:F2}m)");
                        LogInfo($"Direct brut: {directLux:F2} lx");
                        LogInfo($"Facteur de maintenance: {maintenanceFactor:F2}");
                        LogInfo($"Direct maintenu: {directLux * maintenanceFactor:F2} lx");
                        string method = patches == null
                            ? $"facteur {indirectFactor:F3} x direct"
                            : $"radiosité ({patches.Count} patchs)";
                        LogInfo("Méthode indirecte: " + method);
                        LogInfo($"Indirect: {indirectLux:F2} lx");
                        LogInfo($"Total: {pointLux:F2} lx");
                        LogInfo($"Réflectances: {parameters.CeilingReflectance:F2} / {parameters.WallReflectance:F2} / {parameters.FloorReflectance:F2}");
                    }

                    // Coordinates are stored in feet and the value in lux;
                    // CalculateLocalUniformity relies on the feet.
                    var point = new PointPair();
                    point.X(xPos);
                    point.Y(yPos);
                    point.Z(planePoint.Z);
                    point.Lux(pointLux);
                    points.Add(point);
                }
            }

            // Grid statistics are logged here only; the caller recomputes its own from the
            // returned list.
            if (points.Count > 0)
            {
                double avgLux = points.Average(p => p.Lux());
                double minLux = points.Min(p => p.Lux());
                double maxLux = points.Max(p => p.Lux());

                LogInfo(string.Empty);
                LogInfo("========================================");
                LogInfo("RESULTATS GRILLE - Local: " + room.Name);
                LogInfo("========================================");
                LogInfo($"Points calculés: {points.Count}");
                LogInfo($"Moyenne: {avgLux:F1} lx");
                LogInfo($"Minimum: {minLux:F1} lx");
                LogInfo($"Maximum: {maxLux:F1} lx");
                LogInfo($"Uniformité (min/moy): {minLux / avgLux:F2}");
                LogInfo(string.Empty);
            }

            // Stays 0 from the reset when no fixture had a bounding box at the first kept point.
            if (mountingHeights.Count > 0)
            {
                _mountingHeight = mountingHeights.Average();
                LogInfo($"Hauteur moyenne des luminaires: {_mountingHeight:F2} m");
            }

            // Wall samples need solved patches, so without radiosity the list stays empty.
            if (patches != null)
            {
                _surfaceSamples = BuildSurfaceSamples(patches);
            }

            // Glare is computed last, after the grid. An exception there sets a note but keeps the
            // grid points.
            try
            {
                CalculateGlare(room, roomBb, lights, patches, maintenanceFactor);
            }
            catch (Exception ex)
            {
                FileLogger.Warning(LogCategory, "Calcul UGR impossible pour " + room.Name + " : " + ex.Message);
                _glareRating = null;
                _glareNote = "Erreur de calcul UGR";
            }

            return points;
        }

        /// <summary>
        /// Luminances des parois (hors sol et plafond) issues de la radiosité
        /// </summary>
        private static List<SampleMetrics> BuildSurfaceSamples(List<SurfacePatch> patches)
        {
            // Patches whose GetFace() is LightingKind.EQ or LightingKind.Eq are skipped, as are
            // patches with zero or negative reflectance, which also prevents a division by zero
            // below.
            var samples = new List<SampleMetrics>();
            foreach (var patch in patches)
            {
                if (patch.GetFace() == LightingKind.EQ || patch.GetFace() == LightingKind.Eq || patch.GetReflectance() <= 0) continue;

                // Incoming irradiance is recovered as radiosity divided by reflectance. Example:
                // radiosity 60 with reflectance 0.5 gives 120.
                double irradiance = patch.GetRadiosity() / patch.GetReflectance();
                // The value is the patch emission plus 0.855 times the part of the irradiance
                // above that emission, floored at 0. Continuing the example with emission 80: 80 +
                // 0.855 × 40 = 114.2.
                double value = patch.GetEmission() + 0.855 * Math.Max(0, irradiance - patch.GetEmission());
                samples.Add(new SampleMetrics
                {
                    PositionX = patch.GetPosition().X,
                    PositionY = patch.GetPosition().Y,
                    PositionZ = patch.GetPosition().Z,
                    NormalX = patch.GetNormal().X,
                    NormalY = patch.GetNormal().Y,
                    NormalZ = patch.GetNormal().Z,
                    Value = value
                });
            }
            return samples;
        }

        /// <summary>
        /// Calcul de l'éblouissement (UGR) depuis quatre points d'observation face aux murs
        /// </summary>
        private void CalculateGlare(Room room, BoundingBoxXYZ roomBb, List<FamilyInstance> lights, List<SurfacePatch> patches, double maintenanceFactor)
        {
            // Background luminance comes from the solved patches, so without radiosity the rating
            // stays null and only the note is set.
            if (patches == null)
            {
                _glareNote = "UGR indisponible: radiosité désactivée";
                return;
            }

            // Only fixtures with both a location and a bounding box become glare sources.
            var sources = new List<LightSource>();
            foreach (var fi in lights)
            {
                XYZ location = (fi.Location as LocationPoint)?.Point;
                var fiBb = fi.get_BoundingBox(null);
                if (location == null || fiBb == null) continue;

                // One usable fixture without a loaded profile cancels the whole rating, not only
                // that fixture.
                var ies = GetTypeInfo(fi).iesData;
                if (ies == null)
                {
                    _glareNote = "UGR indisponible: fichier IES manquant";
                    return;
                }

                // When the profile units equal GainUnit.Degrees the dimensions are multiplied by
                // 0.3048; otherwise they are used as they are.
                double unitFactor = ies.Units == AntennaPattern.GainUnit.Degrees ? 0.3048 : 1.0;
                double width = Math.Abs(ies.Width) * unitFactor;
                double length = Math.Abs(ies.Length) * unitFactor;
                double height = Math.Abs(ies.Height) * unitFactor;
                // A negative Width together with a negative Length marks a circular source.
                // In that case the area test uses the width alone.
                bool circular = ies.Width < 0 && ies.Length < 0;
                // A zero luminous area cancels the rating. Example: width 0.6 and length 0.6 give
                // 0.36, which passes.
                if ((circular ? width : width * length) <= 1e-6)
                {
                    _glareNote = "UGR indisponible: surface lumineuse nulle";
                    return;
                }

                // The fixture's local X axis gives its rotation about the vertical; a BasisX of
                // (0, 1, 0) gives π/2.
                XYZ axis = fi.GetTransform().BasisX;
                // All positions are converted to metres.
                sources.Add(new LightSource
                {
                    PositionX = location.X * 0.3048,
                    PositionY = location.Y * 0.3048,
                    PositionZ = CalculateLightOriginZ(fi, fiBb, false) * 0.3048,
                    Rotation = Math.Atan2(axis.Y, axis.X),
                    Length = length,
                    Width = width,
                    Height = height,
                    IsCircular = circular,
                    Pattern = (angle, plane) => AntennaPattern.GetIntensity(ies, angle, plane)
                });
            }

            if (sources.Count == 0)
            {
                _glareNote = "UGR indisponible: aucun luminaire exploitable";
                return;
            }

            // Observateur assis (1.2 m), à 0.1 m du mur, regardant vers l'intérieur
            double eyeZ = roomBb.Min.Z + 1.2 * 3.28084;
            // The plan centre of the room box places each observer at the middle of one side.
            double centerX = (roomBb.Min.X + roomBb.Max.X) / 2.0;
            double centerY = (roomBb.Min.Y + roomBb.Max.Y) / 2.0;
            double wallGap = 0.1 * 3.28084;
            // Each observer stands 0.1 m inside one bounding-box side and faces the opposite side:
            // 0 is +X from the Min.X side, π is -X, π/2 is +Y and -π/2 is -Y.
            var observers = new (XYZ Point, double Heading)[]
            {
                (new XYZ(roomBb.Min.X + wallGap, centerY, eyeZ), 0.0),
                (new XYZ(roomBb.Max.X - wallGap, centerY, eyeZ), Math.PI),
                (new XYZ(centerX, roomBb.Min.Y + wallGap, eyeZ), Math.PI / 2.0),
                (new XYZ(centerX, roomBb.Max.Y - wallGap, eyeZ), -Math.PI / 2.0)
            };

            // The background is divided by the maintenance factor when it is positive; a zero or
            // negative factor leaves it undivided.
            double fluxScale = maintenanceFactor > 0 ? maintenanceFactor : 1.0;
            double maxRating = double.NaN;
            int validCount = 0;
            foreach (var (point, heading) in observers)
            {
                // Observers whose position falls outside the room outline, possible in
                // non-rectangular rooms, are skipped.
                if (!IsPointInRoom(room, point)) continue;

                var viewDirection = new XYZ(Math.Cos(heading), Math.Sin(heading), 0);
                // Irradiance seen along the view direction is scaled by 0.855 and by the flux
                // scale. Dividing by π then turns it into the luminance of a perfectly diffuse
                // surface, e.g. 150 lx gives 47.7 cd/m².
                double background = RadiosityCalculator.ComputeIrradianceAlongNormal(point, viewDirection, patches) * 0.855 / fluxScale;
                var observer = new Observer
                {
                    PositionX = point.X * 0.3048,
                    PositionY = point.Y * 0.3048,
                    PositionZ = point.Z * 0.3048,
                    Heading = heading,
                    BackgroundLuminance = background / Math.PI
                };

                // A NaN rating is logged but ignored; the largest valid rating over the observers
                // is kept.
                double rating = LevelCalculator.ComputeGlareRating(observer, sources);
                LogInfo($"UGR observateur X={observer.PositionX:F2}m Y={observer.PositionY:F2}m direction={heading * 180.0 / Math.PI:F0}° fond={observer.BackgroundLuminance:F1} cd/m² -> UGR={rating:F1}");

                if (!double.IsNaN(rating))
                {
                    validCount++;
                    if (double.IsNaN(maxRating) || rating > maxRating)
                    {
                        maxRating = rating;
                    }
                }
            }

            // If every observer was skipped or returned NaN, the rating stays null and the note
            // explains why.
            if (validCount == 0)
            {
                _glareNote = "UGR indisponible: aucun point d'observation valide";
                return;
            }

            // Negative ratings are reported as 0.
            _glareRating = Math.Max(0, maxRating);
            FileLogger.Info(LogCategory, $"UGR {room.Name}: {_glareRating:F1} ({validCount} observateurs)");
        }

        /// <summary>
        /// The result is cached even when no profile was found, so the file search runs once per
        /// type per instance.
        /// </summary>
        private LuminaireTypeInfo GetTypeInfo(FamilyInstance fi)
        {
            ElementId typeId = fi.GetTypeId();
            if (!_typeCache.TryGetValue(typeId, out LuminaireTypeInfo typeInfo))
            {
                typeInfo = LoadTypeInfo(fi, typeId);
                _typeCache[typeId] = typeInfo;
            }
            return typeInfo;
        }

        /// <summary>
        /// Intensité (cd) d'un luminaire à l'angle vertical donné : fichier IES, sinon estimation par type
        /// </summary>
        private double GetLuminaireIntensity(FamilyInstance fi, LuminaireInfo info, double theta)
        {
            // With a profile the intensity is read from the horizontal plane closest to 0°.
            // Without one it is estimated from the fixture's flux and the type name.
            var typeInfo = GetTypeInfo(fi);
            if (typeInfo.iesData != null)
            {
                return GetInterpolatedIntensity(typeInfo.iesData, theta, 0);
            }
            return EstimateIntensity(info.FluxLumineux, theta, typeInfo.typeName);
        }

        /// <summary>
        /// Charger le profil photométrique associé à un type de luminaire
        /// </summary>
        private LuminaireTypeInfo LoadTypeInfo(FamilyInstance fi, ElementId typeId)
        {
            // A type name is always produced: the element type's name, else the family name, else
            // "Inconnu". It feeds the keyword matching in EstimateIntensity.
            var type = _doc.GetElement(typeId) as ElementType;
            string typeName = "Inconnu";
            if (type != null)
            {
                typeName = type.Name ?? fi.Symbol?.Family?.Name ?? "Inconnu";
            }
            else if (fi.Symbol?.Family != null)
            {
                typeName = fi.Symbol.Family.Name;
            }

            var typeInfo = new LuminaireTypeInfo { typeName = typeName };
            // Without an element type no file search is attempted and the profile stays null.
            if (type == null) return typeInfo;

            string familyName = fi.Symbol?.Family?.Name ?? typeName;
            // Type parameters are searched first, then a file whose name matches the family name;
            // ExtractLuminaireInfo uses the same order.
            string iesPath = GetIESFilePath(type) ?? FindIESFile(familyName);
            // A missing file, a null load result or a read error all fall through to the
            // photometric parameter below.
            if (!string.IsNullOrEmpty(iesPath) && File.Exists(iesPath))
            {
                try
                {
                    LogInfo("IES: Lecture du fichier " + iesPath);
                    LogInfo($"IES: Taille du fichier: {new FileInfo(iesPath).Length} octets");
                    var record = AntennaPattern.Load(iesPath);
                    LogInfo($"IES: Fichier chargé: {record != null}");
                    if (record != null)
                    {
                        LogInfo($"IES: Angles verticaux: {record.VerticalAngles?.Count ?? 0}");
                        LogInfo($"IES: Angles horizontaux: {record.HorizontalAngles?.Count ?? 0}");
                        LogInfo($"IES: Flux: {record.TotalLumens:F0} lm");
                        LogInfo($"IES: Intensité max: {record.MaxCandela:F0} cd");
                        LogInfo("IES: Profil associé au type '" + typeName + "'");
                        typeInfo.iesData = record;
                        return typeInfo;
                    }
                    LogInfo("IES: Lecture échouée, fichier ignoré");
                }
                catch (Exception ex)
                {
                    LogInfo("IES: ERREUR de lecture: " + ex.Message);
                    LogInfo("IES: Pile: " + ex.StackTrace);
                }
            }

            // Fichier photométrique défini dans le type Revit
            try
            {
                // Only the file name of the Revit photometric parameter is kept; its directory is
                // dropped and the name is looked up with FindIESFileExtended. ExtractLuminaireInfo
                // does not use this parameter, so flux may come from type parameters while
                // intensity comes from this file.
                Parameter photometricParam = type.get_Parameter(BuiltInParameter.FBX_LIGHT_PHOTOMETRIC_FILE);
                if (photometricParam != null && photometricParam.HasValue)
                {
                    string value = photometricParam.AsString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        string fileName = Path.GetFileName(value);
                        LogInfo("IES: Fichier photométrique Revit: " + fileName);
                        string resolved = FindIESFileExtended(fileName);
                        if (!string.IsNullOrEmpty(resolved) && File.Exists(resolved))
                        {
                            try
                            {
                                LogInfo("IES: Lecture du fichier Revit " + resolved);
                                var record = AntennaPattern.Load(resolved);
                                LogInfo($"IES: Fichier chargé: {record != null}");
                                if (record != null)
                                {
                                    LogInfo($"IES: Angles verticaux: {record.VerticalAngles?.Count ?? 0}");
                                    LogInfo($"IES: Flux: {record.TotalLumens:F0} lm");
                                    LogInfo("IES: Profil associé au type '" + typeName + "' (paramètre Revit)");
                                    typeInfo.iesData = record;
                                    return typeInfo;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogInfo("IES: ERREUR lecture " + resolved + " : " + ex.Message);
                            }
                        }
                        else
                        {
                            LogInfo("IES: Fichier photométrique introuvable: " + fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogInfo("IES: ERREUR paramètre photométrique: " + ex.Message);
            }

            // Reached when every source failed; iesData stays null and intensity falls back to the
            // estimate.
            LogInfo("IES: Aucun profil pour '" + typeName + "', estimation par type");
            return typeInfo;
        }

        /// <summary>
        /// Linear interpolation in the vertical angles of the single horizontal plane closest to
        /// gamma. CandelaTable is indexed by horizontal plane, then by vertical angle.
        /// </summary>
        private double GetInterpolatedIntensity(AntennaPattern.PatternRecord ies, double theta, double gamma = 0)
        {
            if (ies == null) { LogInfo("NO IES within GetInterpolatedIntensity"); return 0; }
            if (ies.CandelaTable == null || ies.CandelaTable.Count == 0) { LogInfo("NO MATRIX within GetInterpolatedIntensity"); return 0; }

            // gIdx is 0 when HorizontalAngles is null or empty.
            int gIdx = FindClosestIndex(ies.HorizontalAngles, gamma);

            int low = 0, high = 0;
            // VerticalAngles is expected in ascending order. The loop finds the first pair that
            // brackets theta.
            for (int i = 0; i < ies.VerticalAngles.Count - 1; i++)
            {
                if (theta >= ies.VerticalAngles[i] && theta <= ies.VerticalAngles[i + 1])
                {
                    low = i; high = i + 1;
                    break;
                }
            }

            // Theta outside the vertical angle range is clamped to the first or last table value
            // instead of extrapolated.
            if (theta < ies.VerticalAngles[0]) return ies.CandelaTable[gIdx][0] * ies.CandelaMultiplier;
            if (theta > ies.VerticalAngles[ies.VerticalAngles.Count - 1]) return ies.CandelaTable[gIdx][ies.VerticalAngles.Count - 1] * ies.CandelaMultiplier;

            double a1 = ies.VerticalAngles[low];
            double a2 = ies.VerticalAngles[high];
            double v1 = ies.CandelaTable[gIdx][low];
            double v2 = ies.CandelaTable[gIdx][high];

            // Example: entries of 800 cd at 30° and 600 cd at 40° give 700 cd at 35°, before
            // multiplying by CandelaMultiplier.
            double t = (theta - a1) / (a2 - a1);
            return (v1 + t * (v2 - v1)) * ies.CandelaMultiplier;
        }

        /// <summary>
        /// Linear scan for the nearest angle. The strict comparison keeps the first index on ties:
        /// for angles 0, 90 and 180 with target 45, both 0 and 90 are 45 away and index 0 wins.
        /// </summary>
        private int FindClosestIndex(List<double> angles, double target)
        {
            if (angles == null || angles.Count == 0) return 0;
            int idx = 0;
            double minDist = Math.Abs(angles[0] - target);
            for (int i = 1; i < angles.Count; i++)
            {
                double dist = Math.Abs(angles[i] - target);
                if (dist < minDist) { minDist = dist; idx = i; }
            }
            return idx;
        }

        /// <summary>
        /// Intensité estimée sans fichier IES, selon le type de luminaire (cône d'émission)
        /// </summary>
        private double EstimateIntensity(double flux, double theta, string lightingType = "General")
        {
            // Directions above the horizontal (theta over 90°) get no light, not a negative one.
            double cosTheta = Math.Max(0.0, Math.Cos(theta * Math.PI / 180.0));
            // angleMax is a full cone angle; only half of it goes into the solid angle below.
            double angleMax = 90.0; // Default broad
            double typeMultiplier = 1.0;

            // The type name is lowercased and tested against keyword groups in order, and the
            // first group that matches decides the cone. A name matching none keeps the 90° cone
            // with multiplier 1.
            string type = lightingType.ToLower();
            if (type.Contains("downlight") || type.Contains("encastré") || type.Contains("recessed") || type.Contains("encastre"))
            {
                angleMax = 60.0; typeMultiplier = 1.8;
            }
            else if (type.Contains("batten") || type.Contains("linear") || type.Contains("linéaire") || type.Contains("cornière"))
            {
                angleMax = 120.0; typeMultiplier = 0.7;
            }
            else if (type.Contains("spot") || type.Contains("projecteur") || type.Contains("focus"))
            {
                angleMax = 45.0; typeMultiplier = 2.2;
            }
            else if (type.Contains("panel") || type.Contains("dalle") || type.Contains("light panel") || type.Contains("suspended"))
            {
                angleMax = 110.0; typeMultiplier = 1.1;
            }

            double thetaMaxRad = (angleMax / 2.0) * (Math.PI / 180.0);
            // The peak intensity spreads the flux over the cone's solid angle 2π(1 − cos
            // half-angle). For 90° that is 2π × (1 − 0.707) ≈ 1.84 sr, so 3600 lm gives about 1956
            // cd straight down.
            double omega = 2 * Math.PI * (1.0 - Math.Cos(thetaMaxRad));
            double peakIntensity = (flux / omega) * typeMultiplier;

            // The Gaussian falloff only matters for cones narrower than 180°, because cosTheta is
            // already 0 beyond 90°. A 60° downlight at 75° keeps exp(-(15/30)²) ≈ 0.78 of its
            // cosine-weighted peak.
            if (theta > angleMax)
            {
                double falloff = Math.Exp(-Math.Pow((theta - angleMax) / 30.0, 2));
                return peakIntensity * cosTheta * falloff;
            }

            return peakIntensity * cosTheta;
        }

        /// <summary>
        /// Local uniformity is the lowest ratio of a point's value to the average of its
        /// neighbours. Below 9 points it returns 1.0, and the result never exceeds 1.0 because the
        /// minimum starts there.
        /// </summary>
        private double CalculateLocalUniformity(List<PointPair> points, double spacing)
        {
            if (points.Count < 9) return 1.0; // Pas assez de points

            double minU0 = 1.0;
            foreach (var p in points)
            {
                // With a step equal to the spacing, a radius of 1.5 steps takes the 8 surrounding
                // points (diagonal 1.41 steps) but not the next ring at 2 steps. A smaller actual
                // step can take in more points.
                double radius = spacing * 1.5;
                var neighbors = points.Where(o => !ReferenceEquals(o, p) && Math.Sqrt(Math.Pow(o.X() - p.X(), 2) + Math.Pow(o.Y() - p.Y(), 2)) <= radius).ToList();
                // Points with fewer than 4 neighbours are skipped, which can leave out corner
                // points with 3. Example: 300 lx against a neighbour average of 400 lx gives 0.75.
                if (neighbors.Count >= 4)
                {
                    double localAvg = neighbors.Average(o => o.Lux());
                    if (localAvg > 0)
                    {
                        double u0 = p.Lux() / localAvg;
                        minU0 = Math.Min(minU0, u0);
                    }
                }
            }

            return minU0;
        }

        /// <summary>
        /// Éclairement direct reçu par chaque patch de paroi (émission initiale de la radiosité)
        /// </summary>
        private void ComputePatchEmissions(List<SurfacePatch> patches, List<FamilyInstance> lights, List<LuminaireInfo> luminaires, double maintenanceFactor)
        {
            // Each patch's emission is the direct irradiance it receives from all fixtures, times
            // the maintenance factor, computed with the same origin and inverse-square rules as
            // the grid.
            for (int i = 0; i < patches.Count; i++)
            {
                var patch = patches[i];
                double irradiance = 0.0;

                for (int j = 0; j < lights.Count; j++)
                {
                    var fi = lights[j];
                    var info = luminaires[j];

                    XYZ source = (fi.Location as LocationPoint)?.Point;
                    if (source == null) continue;

                    var fiBb = fi.get_BoundingBox(null);
                    if (fiBb != null)
                    {
                        double originZ = CalculateLightOriginZ(fi, fiBb, false);
                        source = new XYZ(source.X, source.Y, originZ);
                    }

                    // Patch positions are combined with fixture coordinates in feet; the distance
                    // is converted to metres further down.
                    double dx = patch.GetPosition().X - source.X;
                    double dy = patch.GetPosition().Y - source.Y;
                    double dz = patch.GetPosition().Z - source.Z;

                    double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    // Sources closer than 0.01 ft to a patch centre are skipped so the direction
                    // below stays defined.
                    if (distance < 0.01) continue;

                    double invDist = 1.0 / distance;
                    double ldx = dx * invDist;
                    double ldy = dy * invDist;
                    double ldz = dz * invDist;

                    // Vers "en bas" = (0, 0, -1)
                    double lightDirZ = -ldz;
                    // Unlike the grid, upward rays are not rejected here; theta above 90° reaches
                    // the intensity lookup, which clamps a profile to its last angle and makes the
                    // estimate return 0.
                    double theta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, lightDirZ))) * (180.0 / Math.PI);

                    // Cosinus d'incidence sur la normale du patch
                    double cosInc = -(patch.GetNormal().X * ldx + patch.GetNormal().Y * ldy + patch.GetNormal().Z * ldz);
                    if (cosInc <= 0) continue;

                    double intensity = GetLuminaireIntensity(fi, info, theta);

                    double distM = distance * 0.3048;
                    if (distM < 0.03) distM = 0.03;

                    irradiance += intensity * cosInc / (distM * distM);
                }

                // Stored with the maintenance factor applied, which is why the grid does not apply
                // it again to the radiosity irradiance.
                patch.SetEmission(irradiance * maintenanceFactor);
            }
        }

        /// <summary>
        /// Facteur indirect simplifié (indice du local et réflectances)
        /// </summary>
        private double CalculateIndirectFactor(Room room, LightingCalculator parameters)
        {
            // Repeats the caller's check, so a direct call with radiosity off also gets 0.
            if (!parameters.UseRadiosity) return 0;

            var bb = room.get_BoundingBox(null);
            if (bb == null) return 0;

            double length = (bb.Max.X - bb.Min.X) * 0.3048;
            double width = (bb.Max.Y - bb.Min.Y) * 0.3048;
            double height = (bb.Max.Z - bb.Min.Z) * 0.3048;

            // The room index is L·W / ((L + W)·H), using the room box in metres. Example: 6 × 4 m
            // with 3 m height gives 24 / 30 = 0.8.
            double roomIndex = length * width / ((length + width) * height);
            // CeilingReflectance, WallReflectance and FloorReflectance are weighted 0.3 / 0.5 / 0.2. Example: 0.7,
            // 0.5 and 0.2 give 0.21 + 0.25 + 0.04 = 0.5.
            double reflectance = parameters.CeilingReflectance * 0.3 + parameters.WallReflectance * 0.5 + parameters.FloorReflectance * 0.2;

            double utilisation;
            // Piecewise linear utilisation, continuous at each breakpoint (0.45 at 0.6, 0.53 at 1,
            // 0.65 at 2, 0.73 at 3) and capped at 0.81 from an index of 5. Index 0.8 gives 0.45 +
            // 0.2 × 0.2 = 0.49.
            if (roomIndex < 0.6)
                utilisation = 0.3 + roomIndex * 0.25;
            else if (roomIndex < 1.0)
                utilisation = 0.45 + (roomIndex - 0.6) * 0.2;
            else if (roomIndex < 2.0)
                utilisation = 0.53 + (roomIndex - 1.0) * 0.12;
            else if (roomIndex < 3.0)
                utilisation = 0.65 + (roomIndex - 2.0) * 0.08;
            else
                utilisation = 0.73 + Math.Min(roomIndex - 3.0, 2.0) * 0.04;

            // Continuing the example with reflectance 0.5: 0.49 × 0.5 × 0.48 ≈ 0.118 of the
            // maintained direct light is added as indirect.
            return utilisation * reflectance * 0.48;
        }

        /// <summary>
        /// Wraps the Revit check so an exception keeps the point, treating it as inside, instead of
        /// stopping the analysis.
        /// </summary>
        private bool IsPointInRoom(Room room, XYZ point)
        {
            try
            {
                return room.IsPointInRoom(point);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Trouver les luminaires dans un local
        /// </summary>
        private List<FamilyInstance> FindLightsInRoom(Room room)
        {
            var lights = new List<FamilyInstance>();

            // Every call scans all lighting-fixture instances in the document.
            var collector = new FilteredElementCollector(_doc)
                .OfCategory(BuiltInCategory.OST_LightingFixtures)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>();

            // Without a room box only the first test, the fixture's Room property, can match.
            var bb = room.get_BoundingBox(null);

            foreach (var fi in collector)
            {
                // Test 1: Propriété
                if (fi.Room != null && fi.Room.Id == room.Id)
                {
                    lights.Add(fi);
                    continue;
                }

                // Test 2: Point
                if (bb != null)
                {
                    // The location point is used when present, else the centre of the fixture's
                    // bounding box.
                    XYZ point = (fi.Location as LocationPoint)?.Point;
                    if (point == null)
                    {
                        var fiBb = fi.get_BoundingBox(null);
                        if (fiBb != null) point = (fiBb.Min + fiBb.Max) / 2.0;
                    }

                    if (point != null)
                    {
                        // Tolérance Z plus large pour les luminaires suspendus (1 m)
                        double zTolerance = 1.0 / 0.3048;
                        // Z limits are in feet: 0.01 below the room bottom up to 1 m, 3.28 ft,
                        // above its top.
                        if (point.Z >= bb.Min.Z - 0.01 && point.Z <= bb.Max.Z + zTolerance)
                        {
                            // Point un peu au-dessus du plancher pour le test de room
                            XYZ testPoint = new XYZ(point.X, point.Y, bb.Min.Z + 0.5);
                            // Only the plan position is tested, at 0.5 ft above the room bottom,
                            // so a fixture at or above the room's upper limit is still matched by
                            // its X and Y. A throwing check counts as outside.
                            bool inRoom = false;
                            try { inRoom = room.IsPointInRoom(testPoint); } catch { }

                            if (inRoom)
                            {
                                lights.Add(fi);
                            }
                        }
                    }
                }
            }

            return lights;
        }

        /// <summary>
        /// Identifier et lister les noms des luminaires sans fichier IES dans une liste de locaux
        /// </summary>
        public List<string> GetLuminaireNames(IEnumerable<Room> rooms)
        {
            // Collects, across all given rooms, the display names of fixtures whose extracted info
            // has HasIESFile false. The set removes duplicates when the same type appears in
            // several rooms.
            var manquants = new HashSet<string>();

            foreach (var room in rooms)
            {
                var lights = FindLightsInRoom(room);

                foreach (var fi in lights)
                {
                    var info = ExtractLuminaireInfo(fi);
                    if (!info.HasIESFile)
                    {
                        // The manufacturer and reference are shown when a manufacturer other than
                        // "Inconnu" is known; otherwise the instance name.
                        string nomDisplay = (!string.IsNullOrEmpty(info.Fabricant) && info.Fabricant != "Inconnu")
                            ? info.Fabricant + " - " + info.Reference
                            : info.Nom;

                        manquants.Add(nomDisplay);
                    }
                }
            }

            // Sorted with the default string comparer.
            return manquants.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Extraire les infos d'un luminaire (priorité au fichier IES)
        /// </summary>
        private LuminaireInfo ExtractLuminaireInfo(FamilyInstance lum)
        {
            // Returns an info with only Nom set when the element type cannot be found.
            var info = new LuminaireInfo
            {
                Nom = lum.Name
            };

            var type = _doc.GetElement(lum.GetTypeId()) as ElementType;
            if (type == null) return info;

            string familyName = lum.Symbol?.Family?.Name ?? type.Name;
            string iesPath = GetIESFilePath(type) ?? FindIESFile(familyName);

            bool foundInIES = false;

            // Tentative #1: Fichier IES
            if (!string.IsNullOrEmpty(iesPath) && File.Exists(iesPath))
            {
                try
                {
                    // A null profile or any read error lands in the empty catch with foundInIES
                    // still false, so the parameter path below runs.
                    var iesProfile = AntennaPattern.Load(iesPath);
                    // The flux, power and efficacy come from TotalLumens, InputWatts and Efficacy and are
                    // truncated to whole numbers.
                    info.FluxLumineux = (int)iesProfile.TotalLumens;
                    info.Puissance = (int)iesProfile.InputWatts;
                    info.Efficacite = (int)iesProfile.Efficacy;
                    if (!string.IsNullOrEmpty(iesProfile.Manufacturer)) info.Fabricant = iesProfile.Manufacturer;
                    if (!string.IsNullOrEmpty(iesProfile.Model)) info.Reference = iesProfile.Model;

                    foundInIES = true;
                    info.TypeLuminaire = "Bake";
                    info.CheminFichierIES = iesPath;
                }
                catch { }
            }

            // Tentative #2: Paramètres de la famille
            if (!foundInIES)
            {
                // Each name list is tried in order and the first parameter with a usable value
                // wins. The defaults are 4000 for temperature, 40 for power and 3600 for flux.
                info.TemperatureCouleur = (int)GetParameterValue(type, new[] { "ELU_TEMPERATURE", "TEMPERATURE_COULEUR", "COLOR_TEMPERATURE", "LIGHT_TEMPERATURE" }, 4000);
                info.Puissance = (int)GetParameterValue(type, new[] { "ELU_PDE", "PUISSANCE", "POWER", "WATTAGE", "POWER_RATING", "LIGHT_POWER" }, 40);

                double lumens = GetParameterValue(type, new[] { "ELU_FLUX_LUMINEUX", "FLUX_LUMINEUX", "FLUX", "LUMENS", "LIGHT_FLUX" }, 3600);
                // A flux below 100 is taken as kilolumens, e.g. 3.6 becomes 3600.
                if (lumens < 100) lumens *= 1000;
                info.FluxLumineux = (int)lumens;

                // Integer division: 3600 lm at 40 W gives 90, and 3650 lm also gives 91 only
                // because 3650 / 40 truncates to 91. A power of 0 leaves efficacy unset.
                if (info.Puissance > 0) info.Efficacite = info.FluxLumineux / info.Puissance;

                info.Fabricant = GetStringParameter(type, new[] { "MANUFACTURER", "FABRICANT", "MAKER" }, lum.Symbol?.Family?.Name ?? "Inconnu");
                info.Reference = GetStringParameter(type, new[] { "MODEL", "REFERENCE", "MODEL_NUMBER", "PART_NUMBER" }, type.Name ?? "Standard LED");
                info.TypeLuminaire = GetStringParameter(type, new[] { "ELU_TYPE", "LUMINAIRE_TYPE", "TYPE_LUMINAIRE" }, "Downlight");
            }

            // Fallback température si non trouvée
            if (info.TemperatureCouleur == 0)
                info.TemperatureCouleur = (int)GetParameterValue(type, new[] { "ELU_TEMPERATURE", "TEMPERATURE_COULEUR", "COLOR_TEMPERATURE" }, 4000);

            // Usage and protection index are read on both paths and default to empty strings.
            info.CategorieUsage = GetStringParameter(type, new[] { "ELU_USAGE", "USAGE", "APPLICATION" }, string.Empty);
            info.IndiceProtection = GetStringParameter(type, new[] { "IP_RATING", "INDEX_PROTECTION", "IP" }, string.Empty);

            return info;
        }

        /// <summary>
        /// Rechercher le chemin du fichier IES associé à un type de luminaire
        /// </summary>
        private string GetIESFilePath(ElementType type)
        {
            // The first pass scans every string parameter of the type whose value contains ".ies"
            // in any case. An existing absolute path is returned at once; otherwise the file name
            // is looked up with FindIESFileQuick. The first match in the parameter enumeration
            // order wins.
            try
            {
                foreach (Parameter param in type.Parameters)
                {
                    if (param.StorageType == StorageType.String && param.HasValue)
                    {
                        string val = param.AsString();
                        if (!string.IsNullOrWhiteSpace(val) && val.IndexOf(".ies", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            LogInfo($"IES: Tentative accès Param: [{param.Definition.Name}] Valeur=[{val}]");
                            if (Path.IsPathRooted(val) && File.Exists(val))
                            {
                                LogInfo("IES: SUCCÈS! (Chemin Absolu) -> " + val);
                                return val;
                            }
                            string quickResult = FindIESFileQuick(val);
                            if (!string.IsNullOrEmpty(quickResult)) return quickResult;
                        }
                    }
                }
            }
            catch (Exception eParam)
            {
                // A failure in the first pass is logged and the named-parameter pass still runs.
                LogInfo("IES: ERREUR lecture param: " + eParam.Message);
            }

            // Paramètres standards
            string[] stdParams = {
                "A-Light Parameter File Name",
                "IEObjectFileName",
                "Energy Analysis Annual Data Description",
                "Light Description",
                "IES File",
                "LightFile",
                "Fichier IES",
                "IES_FILE"
            };

            // The named parameters are tried in array order. For each one with text, folders are
            // checked in this order: a direct file in the fixed list, a recursive search in the
            // Revit library folder, then recursive searches in the user folders.
            foreach (var pName in stdParams)
            {
                Parameter param = type.LookupParameter(pName);
                if (param == null || !param.HasValue || param.StorageType != StorageType.String) continue;

                string val = param.AsString();
                if (string.IsNullOrWhiteSpace(val)) continue;

                if (Path.IsPathRooted(val) && File.Exists(val)) return val;
                // An absolute path that does not exist is skipped without any folder search.
                if (Path.IsPathRooted(val)) continue;

                string fileName = Path.GetFileName(val);
                string projPath = _doc.PathName;
                string revitVer = _doc.Application.VersionNumber;

                var possiblePaths = new List<string>();
                if (!string.IsNullOrEmpty(projPath)) possiblePaths.Add(Path.GetDirectoryName(projPath));
                possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\BELNORIA_Utils\Data\IES");
                possiblePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data\IES");
                possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\IES");
                possiblePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data");
                possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\Data\IES");
                possiblePaths.Add(@"C:\Program Files\Autodesk\Revit \BELNORIA_Utils\Data\IES");
                possiblePaths.Add(@"C:\ProgramData\BELNORIA_Utils\Data\IES");
                possiblePaths.Add(@"C:\IES");
                string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                possiblePaths.Add(Path.Combine(commonData, @"Autodesk\RVT " + revitVer + @"\IES"));
                possiblePaths.Add(Path.Combine(commonData, @"BELNORIA_Utils\Data\IES"));
                possiblePaths.Add(Path.GetTempPath());
                possiblePaths.Add(@"C:\Temp");

                string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                var docsRoots = new List<string>
                {
                    Path.Combine(userProfile, "Documents"),
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                };
                // The project folder is searched recursively as well, after the user folders.
                if (!string.IsNullOrEmpty(projPath)) docsRoots.Add(Path.GetDirectoryName(projPath));

                foreach (var existingPath in possiblePaths)
                {
                    if (!Directory.Exists(existingPath)) continue;

                    var fullPath = Path.Combine(existingPath, fileName);
                    if (File.Exists(fullPath))
                    {
                        LogInfo("IES: TROUVÉ (Direct) -> " + fullPath);
                        return fullPath;
                    }
                }

                string libraryPath = @"C:\Program Files\Autodesk\Revit " + revitVer + @"\IES";
                if (Directory.Exists(libraryPath))
                {
                    try
                    {
                        // An access error during the recursive search is swallowed and the next
                        // location is tried.
                        var files = Directory.GetFiles(libraryPath, fileName, SearchOption.AllDirectories);
                        if (files.Length > 0) { LogInfo("IES: TROUVÉ (Recursive) -> " + files[0]); return files[0]; }
                    }
                    catch { }
                }

                foreach (var root in docsRoots)
                {
                    if (!string.IsNullOrEmpty(root) && Directory.Exists(root))
                    {
                        try
                        {
                            var files = Directory.GetFiles(root, fileName, SearchOption.AllDirectories);
                            if (files.Length > 0) { LogInfo("IES: TROUVÉ (UserDocs) -> " + files[0]); return files[0]; }
                        }
                        catch { }
                    }
                }
            }

            // Diagnostic: tous les paramètres texte du type
            LogInfo("IES: ECHEC des standards pour '" + type.Name + "'. Paramètres texte:");
            try
            {
                foreach (Parameter p in type.Parameters)
                {
                    if (p.StorageType == StorageType.String && p.HasValue)
                    {
                        string val = p.AsString();
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            LogInfo($"IES: [DUMP] Param [{p.Definition.Name}] = [{val}]");
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Recherche d'un fichier IES par nom (sans extension) dans les dossiers usuels
        /// </summary>
        private string FindIESFile(string baseName)
        {
            // Matches .ies files by name without extension, case-insensitively, looking only at
            // the top level of each folder. Underscores are ignored on both sides, so a base name
            // "Down_Light" finds "DownLight.ies".
            if (string.IsNullOrEmpty(baseName)) return null;

            string currentUser = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            List<string> basePaths = new List<string> {
                currentUser + @"\BELNORIA_Utils\Data\IES",
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };

            string projPath = _doc.PathName;
            if (!string.IsNullOrEmpty(projPath)) basePaths.Add(Path.GetDirectoryName(projPath));

            string revitVer = _doc.Application.VersionNumber;
            basePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\BELNORIA_Utils\Data\IES");
            basePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data\IES");

            // The folders are checked in list order and the first matching file wins; unreadable
            // folders are skipped.
            foreach (var bp in basePaths)
            {
                if (!Directory.Exists(bp)) continue;

                try
                {
                    var files = Directory.GetFiles(bp, "*.ies", SearchOption.TopDirectoryOnly);
                    foreach (var f in files)
                    {
                        var fNameOnly = Path.GetFileNameWithoutExtension(f);
                        if (string.Equals(fNameOnly, baseName, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(fNameOnly.Replace("_", ""), baseName.Replace("_", ""), StringComparison.OrdinalIgnoreCase))
                        {
                            LogInfo("IES: TROUVÉ (FindIESFile) -> " + f);
                            return f;
                        }
                    }
                }
                catch { }
            }

            LogInfo("IES: ÉCHEC recherche par nom [" + baseName + "]");
            return null;
        }

        /// <summary>
        /// Recherche rapide - vérifie quelques emplacements pour le fichier IES
        /// </summary>
        private string FindIESFileQuick(string filePath)
        {
            // Only the file name of the given value is kept and checked directly in five folders,
            // with no recursion.
            string fileName = Path.GetFileName(filePath);
            string revitVer = _doc.Application.VersionNumber;

            var possiblePaths = new List<string>();
            string projPath = _doc.PathName;
            if (!string.IsNullOrEmpty(projPath)) possiblePaths.Add(Path.GetDirectoryName(projPath));
            possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\BELNORIA_Utils\Data\IES");
            possiblePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data\IES");
            possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\IES");
            possiblePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data");

            foreach (var basePath in possiblePaths)
            {
                if (!Directory.Exists(basePath)) continue;

                string fullPath = Path.Combine(basePath, fileName);
                if (File.Exists(fullPath))
                {
                    LogInfo("IES: TROUVÉ (Rapide) -> " + fullPath);
                    return fullPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Recherche multi-emplacements d'un fichier IES défini par Revit
        /// </summary>
        private string FindIESFileExtended(string fileName)
        {
            // Looks for the exact file name in a fixed folder list, then recursively in two roots,
            // returning the first hit or null.
            if (string.IsNullOrEmpty(fileName)) return null;

            List<string> possiblePaths = new List<string>();
            string revitVer = _doc.Application.VersionNumber;

            string projPath = _doc.PathName;
            if (!string.IsNullOrEmpty(projPath))
            {
                possiblePaths.Add(Path.GetDirectoryName(projPath));
            }

            possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\BELNORIA_Utils\Data\IES");
            possiblePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data\IES");
            possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\IES");
            possiblePaths.Add(@"C:\Users\User\BELNORIA_Utils\Data");
            possiblePaths.Add(@"C:\Program Files\Autodesk\Revit " + revitVer + @"\Data\IES");
            possiblePaths.Add(@"C:\Program Files\Autodesk\Revit \BELNORIA_Utils\Data\IES");
            possiblePaths.Add(@"C:\ProgramData\BELNORIA_Utils\Data\IES");
            possiblePaths.Add(@"C:\IES");
            string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            possiblePaths.Add(Path.Combine(commonData, @"Autodesk\RVT " + revitVer + @"\IES"));
            possiblePaths.Add(Path.Combine(commonData, @"BELNORIA_Utils\Data\IES"));
            possiblePaths.Add(Path.GetTempPath());
            possiblePaths.Add(@"C:\Temp");

            foreach (var existingPath in possiblePaths)
            {
                if (!Directory.Exists(existingPath)) continue;

                var fullPath = Path.Combine(existingPath, fileName);
                if (File.Exists(fullPath)) return fullPath;
            }

            string searchRoot = @"C:\Program Files\Autodesk\Revit " + revitVer + @"\IES";
            if (Directory.Exists(searchRoot))
            {
                try
                {
                    var files = Directory.GetFiles(searchRoot, fileName, SearchOption.AllDirectories);
                    if (files.Length > 0) return files[0];
                }
                catch { }
            }

            searchRoot = @"C:\Users\User\BELNORIA_Utils\Data";
            if (Directory.Exists(searchRoot))
            {
                try
                {
                    var files = Directory.GetFiles(searchRoot, fileName, SearchOption.AllDirectories);
                    if (files.Length > 0) return files[0];
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Tries the names in order and returns the first parameter with a readable number. Doubles
        /// come back in Revit's internal units without conversion.
        /// </summary>
        private double GetParameterValue(ElementType type, string[] names, double defaultValue)
        {
            foreach (string name in names)
            {
                Parameter param = type.LookupParameter(name);
                if (param == null || !param.HasValue) continue;

                try
                {
                    switch (param.StorageType)
                    {
                        case StorageType.Double:
                            return param.AsDouble();
                        case StorageType.Integer:
                            return param.AsInteger();
                        case StorageType.String:
                            string text = param.AsString();
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                // Text keeps only digits, dots and commas, and commas become dots:
                                // "3 600 lm" gives 3600 and "4000K" gives 4000. "1,200.5" becomes
                                // "1.200.5", fails to parse, and the next name is tried.
                                string digits = new string(text.Where(ch => char.IsDigit(ch) || ch == '.' || ch == ',').ToArray());
                                if (double.TryParse(digits.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double value))
                                {
                                    return value;
                                }
                            }
                            // Storage types other than double, integer and string fall through to
                            // the next name.
                            break;
                    }
                }
                catch { }
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the first value that is neither empty nor whitespace among the names, in order;
        /// read errors move on to the next name.
        /// </summary>
        private string GetStringParameter(ElementType type, string[] names, string defaultValue)
        {
            foreach (string name in names)
            {
                Parameter param = type.LookupParameter(name);
                if (param == null || !param.HasValue) continue;

                try
                {
                    string text = param.AsString();
                    if (!string.IsNullOrWhiteSpace(text)) return text;
                }
                catch { }
            }
            return defaultValue;
        }

        /// <summary>
        /// Hauteur de l'origine lumineuse (ft) : paramètre absolu, sinon suspension sous le haut de la bbox, sinon haut de la bbox
        /// </summary>
        private double CalculateLightOriginZ(FamilyInstance fi, BoundingBoxXYZ fiBb, bool verbose)
        {
            // The H_Fixture value is used directly as an absolute Z in internal units.
            Parameter absoluteParam = fi.LookupParameter("H_Fixture");
            if (absoluteParam != null && absoluteParam.HasValue)
            {
                double z = absoluteParam.AsDouble();
                if (verbose)
                {
                    LogInfo($"   Origine lumineuse (paramètre absolu): {z:F2}ft ({z * 0.3048:F2}m)");
                }
                return z;
            }

            Parameter suspensionParam = fi.LookupParameter("Hauteur_Montage");
            if (suspensionParam != null && suspensionParam.HasValue)
            {
                double suspension = suspensionParam.AsDouble();
                // The suspension length is subtracted from the box top, e.g. a top at 9 ft with 2
                // ft of suspension puts the origin at 7 ft.
                double z = fiBb.Max.Z - suspension;
                if (verbose)
                {
                    LogInfo($"   Origine lumineuse: haut {fiBb.Max.Z * 0.3048:F2}m - suspension {suspension * 0.3048:F2}m = {z * 0.3048:F2}m");
                }
                return z;
            }

            // The fixture height is only logged; without either parameter the origin is the box
            // top.
            double height = fiBb.Max.Z - fiBb.Min.Z;
            if (verbose)
            {
                LogInfo("   Origine lumineuse: haut de la bounding box (aucun paramètre de hauteur)");
                LogInfo($"   Max.Z={fiBb.Max.Z * 0.3048:F2}m, hauteur du luminaire={height * 0.3048:F2}m");
            }
            return fiBb.Max.Z;
        }

        /// <summary>
        /// Estimation simplifiée de l'éclairement moyen (facteur d'utilisation 0.7)
        /// </summary>
        private double EstimateAverageLux(double totalFlux, double area)
        {
            // Lumen method: E = Φ × 0.7 / A, e.g. 72000 lm over 100 m² gives 504 lx. The caller
            // only calls it with a positive area.
            double utilisationFactor = 0.7;
            return totalFlux * utilisationFactor / area;
        }

        /// <summary>
        /// Cached per fixture type. iesData stays null when no profile could be loaded, and
        /// typeName drives the keyword estimate in EstimateIntensity.
        /// </summary>
        private class LuminaireTypeInfo
        {
            public AntennaPattern.PatternRecord iesData;
            public string typeName;
        }
    }
}
