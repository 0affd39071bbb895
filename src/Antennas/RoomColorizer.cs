/*
 * Colours Revit rooms in a view with illuminance values through the analysis visualization API.
 * ColorRooms is the entry point. Inside one transaction it keeps the rooms the view can show and
 * builds or reuses a legend text type and a display style scaled to the highest required value. It
 * then prepares the view's SpatialFieldManager and result schema, and adds floor overlays per
 * room, plus wall overlays when samples are passed. ClearAnalysis removes the overlays in its own
 * transaction. The text type, display style and schema are looked up by name first, so repeated
 * runs reuse them instead of adding copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Folders;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Localization;

namespace Antennas
{
    /// <summary>
    /// Stateless helpers. Every document change here happens inside a transaction that ColorRooms
    /// or ClearAnalysis opens, so the private creators must only be called from within one.
    /// </summary>
    public static class RoomColorizer
    {
        private const string IlluminanceStyleName = "Ellavia - Éclairement";

        private const string FalseColorStyleName = "Ellavia - Fausses couleurs";

        /// <summary>
        /// Colore les pièces visibles dans la vue avec leurs valeurs d'éclairement
        /// (SpatialFieldManager + AnalysisDisplayStyle), en une seule transaction.
        /// Retourne le nombre de pièces colorées.
        /// </summary>
        public static int ColorRooms(Document document, View view, IList<(Room, ReviewItem)> rooms, AnalysisSettings settings)
        {
            // The check runs before any transaction is opened, so a null, template or unsupported
            // view fails without touching the document.
            if (!IsAnalyzable(view))
            {
                throw new InvalidOperationException(Strings.eN());
            }
            int coloredCount = 0;
            // The text type, display style, spatial field manager and primitives are all created
            // under this single transaction, so one undo removes the whole colouring.
            using (Transaction transaction = new Transaction(document, Strings.en()))
            {
                transaction.Start();
                // Pièces visibles dans la vue
                List<(Room, ReviewItem)> visibleRooms = new List<(Room, ReviewItem)>();
                // Rooms outside the view are logged by name and dropped. They take no part in the
                // reference value or the legend size, which both depend only on the visible rooms.
                foreach ((Room, ReviewItem) entry in rooms)
                {
                    if (IsRoomVisibleInView(entry.Item1, view))
                    {
                        visibleRooms.Add(entry);
                    }
                    else
                    {
                        FileLogger.Info(Strings.eO(), entry.Item1.Name + Strings.eo() + view.Name + Strings.eP());
                    }
                }
                // Nothing has been changed yet at this point, so rolling back leaves the document
                // as it was and the caller gets 0.
                if (visibleRooms.Count == 0)
                {
                    transaction.RollBack();
                    return 0;
                }
                // Largest RequiredIlluminance() among visible rooms, floored at 1 so the color stops stay positive
                // and ordered even when every value is zero. For example, a maximum of 400 gives
                // stops at 200, 320, 400 and 520.
                double referenceValue = Math.Max(1, visibleRooms.Max(r => r.Item2.RequiredIlluminance()));
                // Must run before GetOrCreateDisplayStyle, because the style's name and legend
                // fonts are derived from the text type chosen here; an invalid id gives the style
                // without a custom text type.
                ElementId legendTextTypeId = GetLegendTextType(document, view, from r in visibleRooms select r.Item1, settings.Mode);
                // The display style is assigned to the view before the manager is obtained.
                // Because the style is looked up by name and its settings are rewritten each run,
                // changing referenceValue updates a style already in use.
                view.AnalysisDisplayStyleId = GetOrCreateDisplayStyle(document, referenceValue, settings.Mode, legendTextTypeId);
                // A manager created here holds one value per point, matching the single
                // measurement name set below and the single-value ValueAtPoint lists built in the
                // overlay methods.
                SpatialFieldManager manager = SpatialFieldManager.GetSpatialFieldManager(view) ?? SpatialFieldManager.CreateSpatialFieldManager(view, 1);
                // Clearing first removes primitives from an earlier run so overlays do not pile up
                // on repeated calls.
                manager.Clear();
                manager.SetMeasurementNames(new List<string> { Strings.ep() });
                manager.LegendShowConfigurationName = false;
                manager.LegendShowDescription = false;
                // The manager keeps its current legend text type when no type could be found or
                // created.
                if (legendTextTypeId != ElementId.InvalidElementId)
                {
                    manager.LegendTextTypeId = legendTextTypeId;
                }
                // Resolved once and shared by every primitive of this run, so all rooms are
                // coloured against the same schema.
                int resultIndex = GetResultIndex(manager);
                foreach ((Room, ReviewItem) entry in visibleRooms)
                {
                    Room room = entry.Item1;
                    ReviewItem result = entry.Item2;
                    // Takes the measurement with the largest Height() that has at least one point. Height()
                    // is also the overlay height in metres.
                    Criterion bestMeasurement = (from m in (result.Criteria() ?? new List<Criterion>())
                                                   where m.MeasurePoints() != null && m.MeasurePoints().Count > 0
                                                   orderby m.Height() descending
                                                   select m).FirstOrDefault();
                    // A room whose criteria are null, empty or all point-free has no
                    // bestMeasurement and is skipped silently. When ShowValues is false the
                    // samples are withheld, which also turns off the wall overlay. Only floor
                    // primitives count toward the result.
                    if (bestMeasurement != null && AddRoomOverlay(manager, resultIndex, room, bestMeasurement, settings.ShowValues ? result.Samples() : null))
                    {
                        coloredCount++;
                    }
                }
                transaction.Commit();
            }
            return coloredCount;
        }

        /// <summary>
        /// Efface les résultats d'analyse affichés dans la vue.
        /// Retourne false si la vue n'a pas de SpatialFieldManager.
        /// </summary>
        public static bool ClearAnalysis(Document document, View view)
        {
            // No manager means nothing was ever drawn in this view, so the method returns false
            // without opening a transaction.
            SpatialFieldManager manager = SpatialFieldManager.GetSpatialFieldManager(view);
            if (manager == null)
            {
                return false;
            }
            using (Transaction transaction = new Transaction(document, Strings.eQ()))
            {
                transaction.Start();
                // Removes the primitives only; the manager, its registered schema and the view's
                // display style stay in place for a later ColorRooms.
                manager.Clear();
                transaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// La pièce intersecte la plage de vue de la vue donnée ? 3D avec zone de coupe :
        /// chevauchement 3D. Plan d'étage : même niveau + plage de cadrage en XY.
        /// Coupe : plage de cadrage en 3D. Autres vues : toujours vrai.
        /// </summary>
        private static bool IsRoomVisibleInView(Room room, View view)
        {
            // A room without a bounding box (for example an unplaced one) is treated as not
            // visible. The room box is compared as-is, its own Transform ignored, against the
            // transformed view box.
            BoundingBoxXYZ roomBox = room.get_BoundingBox(null);
            if (roomBox == null)
            {
                return false;
            }
            // A 3D view without an active section box falls through every test below and counts as
            // visible.
            if (view is View3D view3D && view3D.IsSectionBoxActive)
            {
                return Overlaps3D(roomBox, view3D.GetSectionBox());
            }
            if (view is ViewPlan viewPlan)
            {
                // When the plan has no generating level the level test is skipped and only the
                // crop region decides.
                if (viewPlan.GenLevel != null && room.LevelId != viewPlan.GenLevel.Id)
                {
                    return false;
                }
                if (viewPlan.CropBoxActive && !OverlapsXY(roomBox, viewPlan.CropBox))
                {
                    return false;
                }
                return true;
            }
            // Reads as: views that are not sections, and sections without an active crop, are
            // always visible; a cropped section needs 3D overlap.
            return !(view is ViewSection) || !view.CropBoxActive || Overlaps3D(roomBox, view.CropBox);
        }

        /// <summary>
        /// Min/max englobants de la boîte dans le repère de sa Transform.
        /// </summary>
        private static void GetTransformedExtents(BoundingBoxXYZ box, out XYZ min, out XYZ max)
        {
            // A null Transform is treated as identity, so the extents are then just Min and Max.
            Transform transform = box.Transform ?? Transform.Identity;
            double[] minValues = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] maxValues = new double[] { double.MinValue, double.MinValue, double.MinValue };
            // All eight corners are transformed and an axis-aligned envelope is taken. A rotated
            // crop or section box therefore yields an envelope larger than the box itself, which
            // can admit rooms slightly outside it.
            foreach (double x in new double[] { box.Min.X, box.Max.X })
            {
                foreach (double y in new double[] { box.Min.Y, box.Max.Y })
                {
                    foreach (double z in new double[] { box.Min.Z, box.Max.Z })
                    {
                        XYZ corner = transform.OfPoint(new XYZ(x, y, z));
                        minValues[0] = Math.Min(minValues[0], corner.X);
                        minValues[1] = Math.Min(minValues[1], corner.Y);
                        minValues[2] = Math.Min(minValues[2], corner.Z);
                        maxValues[0] = Math.Max(maxValues[0], corner.X);
                        maxValues[1] = Math.Max(maxValues[1], corner.Y);
                        maxValues[2] = Math.Max(maxValues[2], corner.Z);
                    }
                }
            }
            min = new XYZ(minValues[0], minValues[1], minValues[2]);
            max = new XYZ(maxValues[0], maxValues[1], maxValues[2]);
        }

        /// <summary>
        /// Chevauchement 3D de deux boîtes, avec une marge de 0,33 pi côté boîte de vue.
        /// </summary>
        private static bool Overlaps3D(BoundingBoxXYZ roomBox, BoundingBoxXYZ viewBox)
        {
            GetTransformedExtents(viewBox, out XYZ min, out XYZ max);
            // Strict comparisons after shrinking the view box by 0.33 ft per side. For example,
            // with view X extents 0 to 10 a room must reach past X 0.33 and start before X 9.67. A
            // view box 0.66 ft thick or thinner on any axis matches no room.
            return roomBox.Max.X > min.X + 0.33 && roomBox.Min.X < max.X - 0.33 && roomBox.Max.Y > min.Y + 0.33 && roomBox.Min.Y < max.Y - 0.33 && roomBox.Max.Z > min.Z + 0.33 && roomBox.Min.Z < max.Z - 0.33;
        }

        /// <summary>
        /// Chevauchement 2D (XY) d'une pièce et d'une plage de cadrage de plan
        /// d'étage. Pas de clamp Z : en plan les plages sont verticalement
        /// sans bornes utiles.
        /// </summary>
        private static bool OverlapsXY(BoundingBoxXYZ roomBox, BoundingBoxXYZ viewBox)
        {
            GetTransformedExtents(viewBox, out XYZ min, out XYZ max);
            // Same 0.33 ft shrink as Overlaps3D on X and Y only. For example, a room spanning X
            // 9.5 to 20 against a crop from 0 to 10 still overlaps, since 9.5 is below 9.67.
            return roomBox.Max.X > min.X + 0.33 && roomBox.Min.X < max.X - 0.33 && roomBox.Max.Y > min.Y + 0.33 && roomBox.Min.Y < max.Y - 0.33;
        }

        /// <summary>
        /// Public so callers can test a view up front; ColorRooms throws when this is false. Only
        /// plan, 3D and section views qualify, and templates never do.
        /// </summary>
        public static bool IsAnalyzable(View view)
        {
            return view != null && !view.IsTemplate && (view is ViewPlan || view is View3D || view is ViewSection);
        }

        /// <summary>
        /// Overlay d'une pièce : faces planes inférieures de sa géométrie spatiale,
        /// décalées vers le haut de la hauteur de mesure (au moins 0,01 m), avec les
        /// points de mesure projetés sur chaque face.
        /// </summary>
        private static bool AddRoomOverlay(SpatialFieldManager manager, int resultIndex, Room room, Criterion measurement, List<SampleMetrics> samples)
        {
            // The room solid is recomputed on each call with default boundary options; a null
            // result or null geometry makes the room count as not coloured.
            SpatialElementGeometryResults geometryResults = new SpatialElementGeometryCalculator(room.Document, new SpatialElementBoundaryOptions()).CalculateSpatialElementGeometry(room);
            Solid solid = geometryResults?.GetGeometry();
            if (solid == null)
            {
                return false;
            }
            // Keeps planar faces whose normal points mostly downward (Z below -0.9), i.e. the
            // room's bottom faces; curved or sloped floors are ignored.
            List<PlanarFace> floorFaces = (from f in solid.Faces.OfType<PlanarFace>()
                                           where f.FaceNormal.Z < -0.9
                                           select f).ToList();
            if (floorFaces.Count == 0)
            {
                return false;
            }
            // Height() in metres converted to feet, never below 0.01 m (about 0.0328 ft). For example,
            // 0.85 m gives 2.789 ft.
            double offsetFeet = Math.Max(measurement.Height(), 0.01) * 3.28084;
            bool added = false;
            foreach (PlanarFace face in floorFaces)
            {
                double faceZ = face.Origin.Z;
                List<UV> points = new List<UV>();
                List<Autodesk.Revit.DB.Analysis.ValueAtPoint> values = new List<Autodesk.Revit.DB.Analysis.ValueAtPoint>();
                foreach (PointPair point in measurement.MeasurePoints())
                {
                    // Each measure point is placed at the face's height and projected. A point
                    // inside the face projects onto itself (distance at most 0.001 ft), while one
                    // outside it lands on an edge at a larger distance and is dropped, so every
                    // floor face takes only its own points.
                    IntersectionResult projection = face.Project(new XYZ(point.X(), point.Y(), faceZ));
                    if (projection != null && !(projection.Distance > 0.001))
                    {
                        points.Add(projection.UVPoint);
                        values.Add(new Autodesk.Revit.DB.Analysis.ValueAtPoint(new List<double> { point.Lux() }));
                    }
                }
                // A face with fewer than three points gets no primitive. If no face qualifies, a
                // warning is logged and the method returns false, yet the wall overlay below can
                // still be drawn.
                if (points.Count >= 3)
                {
                    // The primitive is the floor face itself lifted by offsetFeet; the UV points
                    // stay on the face and move with it.
                    int primitiveId = manager.AddSpatialFieldPrimitive(face, Transform.CreateTranslation(new XYZ(0.0, 0.0, offsetFeet)));
                    manager.UpdateSpatialFieldPrimitive(primitiveId, new FieldDomainPointsByUV(points), new FieldValues(values), resultIndex);
                    added = true;
                }
            }
            if (!added)
            {
                FileLogger.Warning(Strings.eO(), Strings.eq() + room.Name);
            }
            if (samples != null && samples.Count > 0)
            {
                AddWallOverlay(manager, resultIndex, room, solid, samples);
            }
            return added;
        }

        /// <summary>
        /// Overlay des faces verticales de la pièce : chaque face est décalée de
        /// 0,0328 pi vers l'intérieur et reçoit les échantillons proches de son plan.
        /// </summary>
        private static void AddWallOverlay(SpatialFieldManager manager, int resultIndex, Room room, Solid solid, List<SampleMetrics> samples)
        {
            int faceCount = 0;
            // Keeps planar faces whose normal is within about 6 degrees of horizontal (|Z| below
            // 0.1), i.e. walls of the room solid. Every face is tested against the full sample
            // list.
            foreach (PlanarFace face in from f in solid.Faces.OfType<PlanarFace>()
                                        where Math.Abs(f.FaceNormal.Z) < 0.1
                                        select f)
            {
                XYZ normal = face.FaceNormal;
                List<UV> points = new List<UV>();
                List<Autodesk.Revit.DB.Analysis.ValueAtPoint> values = new List<Autodesk.Revit.DB.Analysis.ValueAtPoint>();
                foreach (SampleMetrics sample in samples)
                {
                    // Keeps only samples whose normal is nearly opposite the face normal (dot
                    // product at most -0.9, within about 26 degrees). The normals are not
                    // normalised here, so this assumes unit-length normals.
                    if (sample.NormalX * normal.X + sample.NormalY * normal.Y + sample.NormalZ * normal.Z > -0.9)
                    {
                        continue;
                    }
                    XYZ samplePoint = new XYZ(sample.PositionX, sample.PositionY, sample.PositionZ);
                    // Samples more than 0.5 ft from the face's plane are skipped, then projection
                    // may land up to 0.5 ft away, so samples slightly past the face edges still
                    // attach to it.
                    if (Math.Abs((samplePoint - face.Origin).DotProduct(normal)) > 0.5)
                    {
                        continue;
                    }
                    IntersectionResult projection = face.Project(samplePoint);
                    if (!(projection == null) && !(projection.Distance > 0.5))
                    {
                        points.Add(projection.UVPoint);
                        values.Add(new Autodesk.Revit.DB.Analysis.ValueAtPoint(new List<double> { sample.Value }));
                    }
                }
                if (points.Count >= 3)
                {
                    // Shifts the primitive 0.0328 ft (about 1 cm) against the face normal so the
                    // colour does not sit exactly on the wall surface.
                    int primitiveId = manager.AddSpatialFieldPrimitive(face, Transform.CreateTranslation(normal.Multiply(-0.0328)));
                    manager.UpdateSpatialFieldPrimitive(primitiveId, new FieldDomainPointsByUV(points), new FieldValues(values), resultIndex);
                    faceCount++;
                }
            }
            // Logged per room with the number of wall faces that received a primitive, including
            // zero.
            FileLogger.Info(Strings.eO(), room.Name + Strings.bu() + faceCount + Strings.eR());
        }

        private static int GetResultIndex(SpatialFieldManager manager)
        {
            // Reuses a schema already registered under the same name so repeated runs do not
            // register duplicates.
            foreach (int index in manager.GetRegisteredResults())
            {
                if (manager.GetResultSchema(index).Name == Strings.er())
                {
                    return index;
                }
            }
            AnalysisResultSchema schema = new AnalysisResultSchema(Strings.er(), Strings.eS());
            // One unit with multiplier 1.0, so the displayed numbers are the raw values passed in
            // the overlays.
            schema.SetUnits(new List<string> { Strings.es() }, new List<double> { 1.0 });
            return manager.RegisterResult(schema);
        }

        /// <summary>
        /// Type de texte de la légende, dont la hauteur (1,5 à 5 mm, par pas de 0,5)
        /// dépend de la plus grande pièce, de l'échelle de la vue et du mode.
        /// Aucun type en mode sans légende.
        /// </summary>
        private static ElementId GetLegendTextType(Document document, View view, IEnumerable<Room> rooms, ColorMode mode)
        {
            // No legend is shown in this mode, so no text type is created.
            if (mode == ColorMode.dB)
            {
                return ElementId.InvalidElementId;
            }
            double largestRoomExtentFeet = 0.0;
            foreach (Room room in rooms)
            {
                BoundingBoxXYZ boundingBox = room.get_BoundingBox(null);
                if (boundingBox != null)
                {
                    // The largest X or Y extent over all rooms, in feet. Rooms without a bounding
                    // box are ignored, and if none has one the height falls back to 2 mm.
                    largestRoomExtentFeet = Math.Max(largestRoomExtentFeet, Math.Max(boundingBox.Max.X - boundingBox.Min.X, boundingBox.Max.Y - boundingBox.Min.Y));
                }
            }
            int scale = Math.Max(1, view.Scale);
            double roomSizeMillimeters = largestRoomExtentFeet * 304.8 / scale;
            double sizeRatio = ((mode == ColorMode.da) ? 0.9 : ((mode == ColorMode.Dz) ? 0.4 : 0.6));
            // For example, a largest extent of 40 ft at scale 50 gives 40 × 304.8 / 50 = 243.84
            // mm. At ratio 0.6 that is 0.6 × 243.84 / 30 ≈ 4.88 mm before clamping.
            double textHeight = ((roomSizeMillimeters > 0.0) ? (sizeRatio * roomSizeMillimeters / 30.0) : 2.0);
            // Clamps to 1.5–5 mm and rounds to the nearest half millimetre: 4.88 becomes 9.75,
            // rounds to 10 and ends at 5.0. Math.Round rounds halves to even, so 2.25 gives 4.5,
            // which rounds to 4, and ends at 2.0.
            textHeight = Math.Round(Math.Max(1.5, Math.Min(5.0, textHeight)) * 2.0) / 2.0;
            FileLogger.Info(Strings.eO(), Strings.eT() + mode + Strings.et() + scale + Strings.eU() + roomSizeMillimeters.ToString(Strings.br()) + Strings.eu() + textHeight.ToString(Strings.eV()) + Strings.ev());
            return GetOrCreateTextType(document, textHeight);
        }

        private static ElementId GetOrCreateTextType(Document document, double textHeight)
        {
            // The height is part of the name, so each half-millimetre size maps to one reusable
            // text type.
            string textTypeName = Strings.eW() + textHeight.ToString(Strings.eV()) + Strings.ev();
            List<TextNoteType> textNoteTypes = new FilteredElementCollector(document).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();
            TextNoteType textNoteType = textNoteTypes.FirstOrDefault(tt => tt.Name == textTypeName);
            if (textNoteType != null)
            {
                return textNoteType.Id;
            }
            // A new type is duplicated from whichever text type the collector returns first. A
            // document with no text types gets no custom legend font.
            TextNoteType textNoteTypeSource = textNoteTypes.FirstOrDefault();
            if (textNoteTypeSource == null)
            {
                return ElementId.InvalidElementId;
            }
            try
            {
                TextNoteType textNoteTypeNew = (TextNoteType)textNoteTypeSource.Duplicate(textTypeName);
                // Revit stores text size in feet, so millimetres are divided by 304.8; for
                // example, 2.5 mm becomes about 0.0082 ft. Parameters that are absent are skipped.
                textNoteTypeNew.get_Parameter(BuiltInParameter.TEXT_SIZE)?.Set(textHeight / 304.8);
                textNoteTypeNew.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE)?.Set(1.0);
                textNoteTypeNew.get_Parameter(BuiltInParameter.TEXT_FONT)?.Set(Strings.t());
                return textNoteTypeNew.Id;
            }
            catch (Exception ex)
            {
                FileLogger.Warning(Strings.eO(), Strings.ew() + ex.Message);
                return ElementId.InvalidElementId;
            }
        }

        private static ElementId GetOrCreateDisplayStyle(Document document, double referenceValue, ColorMode mode, ElementId textTypeId)
        {
            AnalysisDisplayColoredSurfaceSettings analysisDisplayColoredSurfaceSettings = new AnalysisDisplayColoredSurfaceSettings
            {
                ShowGridLines = false
            };
            // Gradient from dark red at the minimum to green at the maximum. The intermediate
            // stops below are all multiples of referenceValue, which ColorRooms keeps at least 1
            // so they stay ordered.
            AnalysisDisplayColorSettings analysisDisplayColorSettings = new AnalysisDisplayColorSettings
            {
                ColorSettingsType = AnalysisDisplayStyleColorSettingsType.GradientColor,
                MinColor = new Autodesk.Revit.DB.Color(139, 0, 0),
                MaxColor = new Autodesk.Revit.DB.Color(20, 150, 60)
            };
            analysisDisplayColorSettings.SetIntermediateColors(new List<AnalysisDisplayColorEntry>
            {
                new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(255, 69, 0), 0.5 * referenceValue),
                new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(255, 200, 0), 0.8 * referenceValue),
                new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(150, 255, 0), 1.0 * referenceValue),
                new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(40, 200, 40), 1.3 * referenceValue)
            });
            AnalysisDisplayLegendSettings analysisDisplayLegendSettings = new AnalysisDisplayLegendSettings();
            if (textTypeId != ElementId.InvalidElementId)
            {
                analysisDisplayLegendSettings.TextTypeId = textTypeId;
                analysisDisplayLegendSettings.HeadingTextTypeId = textTypeId;
            }
            // The legend settings are built even in the legendless mode; only ShowLegend differs.
            analysisDisplayLegendSettings.ShowLegend = mode != ColorMode.dB;
            analysisDisplayLegendSettings.NumberOfSteps = 8;
            analysisDisplayLegendSettings.ShowDataDescription = false;
            analysisDisplayLegendSettings.ShowDataName = false;
            analysisDisplayLegendSettings.Rounding = 10.0;
            // The style name follows the text type's name, so each legend text size gets its own
            // style. Without a text type a single fixed name is used.
            string styleName = ((textTypeId != ElementId.InvalidElementId) ? (Strings.ex() + document.GetElement(textTypeId).Name.Replace(Strings.eW(), Strings.eY())) : Strings.eX());
            AnalysisDisplayStyle analysisDisplayStyle = (from e in new FilteredElementCollector(document).OfClass(typeof(AnalysisDisplayStyle)).Cast<AnalysisDisplayStyle>()
                                                         where e.Name == styleName
                                                         select e).FirstOrDefault();
            // An existing style with this name is overwritten with the current settings, so its
            // colour stops follow the latest referenceValue.
            if (analysisDisplayStyle != null)
            {
                analysisDisplayStyle.SetColoredSurfaceSettings(analysisDisplayColoredSurfaceSettings);
                analysisDisplayStyle.SetColorSettings(analysisDisplayColorSettings);
                analysisDisplayStyle.SetLegendSettings(analysisDisplayLegendSettings);
                return analysisDisplayStyle.Id;
            }
            return AnalysisDisplayStyle.CreateAnalysisDisplayStyle(document, styleName, analysisDisplayColoredSurfaceSettings, analysisDisplayColorSettings, analysisDisplayLegendSettings).Id;
        }
    }
}
