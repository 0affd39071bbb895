/*
 * Turns a room's measured illuminance points into a false-colour PNG heat map and returns the
 * saved path, or null when there are no points or any step throws. RenderRoomDiagram takes the
 * plot bounds from the room's bounding box, or from the points when there is no room, and sizes
 * the image to that aspect ratio. It then draws in layer order: plot frame, optional wall-offset
 * inset, one labelled cell per point, lighting-fixture markers, legend, then title and statistics.
 * GetFalseColor serves both the cells and the legend, so they share one colour scale relative to
 * targetLux. Point coordinates share the room bounding box's units (feet), while gridSpacing and
 * wallOffset are converted from metres at 3.28084 feet per metre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using App.Folders;
using Color = System.Drawing.Color;

namespace Antennas
{
    public class RoomDiagramRenderer
    {
        /// <summary>
        /// All drawing uses layout coordinates, and the bitmap is created this many times larger
        /// with a matching ScaleTransform, so a 1200 by 600 layout saves as a 3600 by 1800 PNG.
        /// </summary>
        private const int ResolutionScale = 3; // 3x higher resolution

        public static string RenderRoomDiagram(Room room, List<PointPair> points, double targetLux, string outputPath, double gridSpacing = 1.0, double wallOffset = 0.0)
        {
            // A null or empty point list returns null before anything is drawn or written.
            if (points == null || points.Count == 0)
                return null;

            try
            {
                // Calculate cell spacing in feet
                var cellWidth = CalculateSpacing(points.Select(p => p.X()), gridSpacing * 3.28084);
                // On each axis the cell size is the smallest gap between distinct point
                // coordinates; with only one distinct coordinate it falls back to gridSpacing
                // converted from metres to feet.
                var cellHeight = CalculateSpacing(points.Select(p => p.Y()), gridSpacing * 3.28084);

                // Get room bounding box for gridline alignment
                BoundingBoxXYZ boundingBox = room?.get_BoundingBox(null);
                // With a room, the plot spans its bounding box, requested with no view, so cells
                // line up with the room extents.
                double minX, maxX, minY, maxY;
                
                if (boundingBox != null)
                {
                    minX = boundingBox.Min.X;
                    maxX = boundingBox.Max.X;
                    minY = boundingBox.Min.Y;
                    maxY = boundingBox.Max.Y;
                }
                else
                {
                    // Without a room, the bounds are the outermost points widened by half a cell
                    // so that edge cells fit: points at X 0.5 to 4.5 with 1-foot cells give minX 0
                    // and maxX 5.
                    minX = points.Min(p => p.X()) - cellWidth / 2;
                    maxX = points.Max(p => p.X()) + cellWidth / 2;
                    minY = points.Min(p => p.Y()) - cellHeight / 2;
                    maxY = points.Max(p => p.Y()) + cellHeight / 2;
                }

                var rangeX = maxX - minX;
                var rangeY = maxY - minY;

                // A zero span would cause a division by zero in every later mapping, so it becomes
                // 1.
                if (rangeX == 0) rangeX = 1;
                if (rangeY == 0) rangeY = 1;

                // Size calculation
                double aspectRatio = rangeX / rangeY;
                int margin = 60;  // Outer margin
                int legendWidth = 280;  // Right margin for color legend
                int headerHeight = 80;  // Header margin for title
                // Removing legend, header and margins from a 1200 by 1400 canvas leaves a plot
                // area of at most 800 by 1200 layout pixels.
                int maxPlotWidth = 1200 - legendWidth - 2 * margin;
                int maxPlotHeight = 1400 - headerHeight - 2 * margin;

                int plotWidth, plotHeight;

                // Rooms wider than 800:1200 fill the width and the rest fill the height: a 40 by
                // 20 foot room has ratio 2, giving an 800 by 400 plot and a 1200 by 600 image.
                if (aspectRatio > (double)maxPlotWidth / maxPlotHeight)
                {
                    plotWidth = maxPlotWidth;
                    plotHeight = (int)(plotWidth / aspectRatio);
                }
                else
                {
                    plotHeight = maxPlotHeight;
                    plotWidth = (int)(plotHeight * aspectRatio);
                }

                // These minimums can override the aspect fit: a ratio of 10 gives a height of 80,
                // which is raised to 300, so a very narrow room is drawn stretched.
                plotWidth = Math.Max(400, plotWidth);
                plotHeight = Math.Max(300, plotHeight);

                int imageWidth = plotWidth + legendWidth + 2 * margin;
                int imageHeight = plotHeight + headerHeight + 2 * margin;
                // The legend takes the rightmost 280 pixels; in a 1200-wide image it starts at x
                // 920.
                int legendX = imageWidth - legendWidth;

                using (var bitmap = new Bitmap(imageWidth * ResolutionScale, imageHeight * ResolutionScale))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.ScaleTransform(ResolutionScale, ResolutionScale);
                        graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                        graphics.Clear(Color.White);

                        int plotLeft = margin;
                        int plotRight = plotLeft + plotWidth;
                        int plotTop = margin + headerHeight;
                        int plotBottom = plotTop + plotHeight;

                        // Draw boundary box
                        DrawBoundaryBox(graphics, plotLeft, plotRight, plotTop, plotBottom);

                        // Draw inset boundary for the wall offset
                        if (wallOffset > 0.001)
                        {
                            // The offset is converted to feet and scaled separately on each axis:
                            // 0.5 m is about 1.64 ft, which over a 40-foot span and 800 pixels
                            // gives 32 pixels after truncation.
                            double offsetFeet = wallOffset * 3.28084;
                            int offsetX = (int)((offsetFeet / rangeX) * plotWidth);
                            int offsetY = (int)((offsetFeet / rangeY) * plotHeight);

                            int insetLeft = plotLeft + offsetX;
                            int insetTop = plotTop + offsetY;
                            int insetWidth = plotWidth - 2 * offsetX;
                            int insetHeight = plotHeight - 2 * offsetY;

                            // The inset is skipped when the offset uses up the whole span. It is
                            // drawn before the cells, so cells can cover it.
                            if (insetWidth > 0 && insetHeight > 0)
                            {
                                using (var insetPen = new Pen(Color.FromArgb(220, 255, 140, 0), 2))
                                {
                                    insetPen.DashStyle = DashStyle.Dash;
                                    graphics.DrawRectangle(insetPen, insetLeft, insetTop, insetWidth, insetHeight);
                                }
                            }
                        }

                        // Calculate cell dimensions
                        double cellPixelWidth = (cellWidth / rangeX) * plotWidth;
                        double cellPixelHeight = (cellHeight / rangeY) * plotHeight;
                        // Value text is the smaller cell side divided by five, held between 6 and
                        // 10 points: a 65-pixel cell gives 13, which is capped at 10.
                        float valueFontSize = Math.Max(6, Math.Min(10, (float)(Math.Min(cellPixelWidth, cellPixelHeight) / 5)));

                        // Draw points
                        foreach (var point in points)
                        {
                            double relX = (point.X() - minX) / rangeX;
                            double relY = (point.Y() - minY) / rangeY;
                            float centerX = (float)(plotLeft + relX * plotWidth);
                            // Screen Y grows downward, so model Y is measured up from the bottom
                            // edge of the plot.
                            float centerY = (float)(plotBottom - relY * plotHeight);

                            var cellColor = GetFalseColor(point.Lux(), targetLux);
                            float drawWidth = (float)cellPixelWidth;
                            float drawHeight = (float)cellPixelHeight;
                            float cellLeft = centerX - drawWidth / 2;
                            float cellTop = centerY - drawHeight / 2;

                            using (var fillBrush = new SolidBrush(cellColor))
                            {
                                graphics.FillRectangle(fillBrush, cellLeft, cellTop, drawWidth, drawHeight);
                            }

                            using (var borderPen = new Pen(Color.FromArgb(100, 0, 0, 0), 1))
                            {
                                graphics.DrawRectangle(borderPen, cellLeft, cellTop, drawWidth, drawHeight);
                            }

                            using (var valueFont = new Font(Localization.Strings.t(), valueFontSize, FontStyle.Bold))
                            using (var textBrush = new SolidBrush(Color.Black))
                            using (var backgroundBrush = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
                            {
                                string valueText = point.Lux().ToString(Localization.Strings.br());
                                var textSize = graphics.MeasureString(valueText, valueFont);
                                float textX = centerX - textSize.Width / 2;
                                float textY = centerY - textSize.Height / 2;

                                // A translucent white box behind the number keeps it readable on
                                // any cell colour.
                                graphics.FillRectangle(backgroundBrush, textX - 2, textY - 1, textSize.Width + 4, textSize.Height + 2);
                                graphics.DrawString(valueText, valueFont, textBrush, textX, textY);
                            }
                        }

                        // Draw light position indicator for uniformity
                        if (room != null)
                        {
                            // Markers are drawn after the cells so they stay on top, and they use
                            // the same bounds so both line up.
                            DrawLightPositions(graphics, room, plotLeft, plotRight, plotTop, plotBottom, 
                                minX, maxX, minY, maxY, plotWidth, plotHeight);
                        }

                        // Draw legend
                        DrawLegend(graphics, targetLux, legendX, imageHeight);

                        // Title and info
                        string roomName = room?.Name ?? Localization.Strings.dM();
                        // Title and statistics sit in the header band above plotTop, which is 140
                        // layout pixels down.
                        using (var titleFont = new Font(Localization.Strings.t(), 14, FontStyle.Bold))
                        using (var titleBrush = new SolidBrush(Color.Black))
                        {
                            graphics.DrawString($"{Localization.Strings.FB()}{roomName}", titleFont, titleBrush, margin, 15);
                        }

                        using (var infoFont = new Font(Localization.Strings.t(), 9))
                        using (var infoBrush = new SolidBrush(Color.Black))
                        {
                            // Average, minimum and maximum are taken over the measured points, not
                            // over the plot area.
                            double average = points.Average(r => r.Lux());
                            double minimum = points.Min(r => r.Lux());
                            double maximum = points.Max(r => r.Lux());
                            graphics.DrawString($"{Localization.Strings.Fb()}{average.ToString(Localization.Strings.br())}{Localization.Strings.FC()}{minimum.ToString(Localization.Strings.br())}{Localization.Strings.Fc()}{maximum.ToString(Localization.Strings.br())}{Localization.Strings.FD()}{gridSpacing.ToString(Localization.Strings.aP())}{Localization.Strings.Fd()}", infoFont, infoBrush, margin, 38);
                        }

                        // The output folder is created first; CreateDirectory does nothing if it
                        // already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
                        bitmap.Save(outputPath, System.Drawing.Imaging.ImageFormat.Png);
                        return outputPath;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in measuring, drawing or saving becomes a null result, so callers
                // check for null rather than catching.
                return null;
            }
        }

        private static void DrawBoundaryBox(Graphics graphics, int left, int right, int top, int bottom)
        {
            using (var boundaryPen = new Pen(Color.Gray, 2))
            {
                boundaryPen.DashStyle = DashStyle.Dash;
                graphics.DrawRectangle(boundaryPen, left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// Maps value/targetLux onto five linear bands whose ends meet, so the colour changes
        /// continuously: ratio 0 is (139,0,0), 0.5 is (255,69,0), 0.8 is (255,200,0), 1.0 is
        /// (150,255,0), 1.3 is (40,200,40) and 2.0 is (20,150,60).
        /// </summary>
        private static Color GetFalseColor(double value, double targetLux)
        {
            // The ratio is clamped to 0..2, so every value at or above twice the target gets the
            // last colour.
            double ratio = Math.Max(0, Math.Min(2.0, value / targetLux));
            int red, green, blue;

            if (ratio < 0.5)
            {
                double t = ratio / 0.5;
                red = (int)(139 + t * 116);
                green = (int)(t * 69);
                blue = 0;
            }
            else if (ratio < 0.8)
            {
                // Ratio 0.65 gives t 0.5, so green is 69 + 65.5, truncated to 134, and the colour
                // is (255,134,0).
                double t = (ratio - 0.5) / 0.3;
                red = 255;
                green = (int)(69 + t * 131);
                blue = 0;
            }
            else if (ratio < 1.0)
            {
                double t = (ratio - 0.8) / 0.2;
                red = (int)(255 - t * 105);
                green = (int)(200 + t * 55);
                blue = 0;
            }
            else if (ratio < 1.3)
            {
                double t = (ratio - 1.0) / 0.3;
                red = (int)(150 - t * 110);
                green = (int)(255 - t * 55);
                blue = (int)(t * 40);
            }
            else
            {
                double t = Math.Min(1.0, (ratio - 1.3) / 0.7);
                red = (int)(40 - t * 20);
                green = (int)(200 - t * 50);
                blue = (int)(40 + t * 20);
            }

            // The final clamp keeps each channel in the 0..255 range that Color.FromArgb accepts.
            return Color.FromArgb(
                Math.Max(0, Math.Min(255, red)),
                Math.Max(0, Math.Min(255, green)),
                Math.Max(0, Math.Min(255, blue))
            );
        }

        private static void DrawLegend(Graphics graphics, double targetLux, int legendX, int imageHeight)
        {
            // The gradient bar is 30 by 200 pixels, placed 50 pixels into the legend area with its
            // top at y 100.
            int barX = legendX + 50;
            int barTop = 100;
            int barWidth = 30;
            int barHeight = 200;

            using (var unitFont = new Font(Localization.Strings.t(), 11, FontStyle.Bold))
            using (var unitBrush = new SolidBrush(Color.Black))
            {
                string unitText = Localization.Strings.FE();
                var unitSize = graphics.MeasureString(unitText, unitFont);
                float unitX = barX + (barWidth - unitSize.Width) / 2;
                // The unit text is centred over the bar and sits 5 pixels above it.
                graphics.DrawString(unitText, unitFont, unitBrush, unitX, barTop - unitSize.Height - 5);
            }

            for (int row = 0; row < barHeight; row++)
            {
                // Row 0 shows twice the target and each lower row steps down by 0.01 of the
                // target, so row 100 is exactly the target and row 199 is 0.01 of it.
                double gradientRatio = 2.0 * (1.0 - (double)row / barHeight);
                var rowColor = GetFalseColor(gradientRatio * targetLux, targetLux);
                using (var rowPen = new Pen(rowColor, 1))
                {
                    graphics.DrawLine(rowPen, barX, barTop + row, barX + barWidth, barTop + row);
                }
            }

            using (var framePen = new Pen(Color.Black, 2))
            {
                graphics.DrawRectangle(framePen, barX, barTop, barWidth, barHeight);
            }

            using (var labelFont = new Font(Localization.Strings.t(), 10))
            using (var labelBrush = new SolidBrush(Color.Black))
            using (var tickPen = new Pen(Color.Black, 2))
            {
                var ticks = new[]
                {
                    (2.0, Localization.Strings.Fe(), (targetLux * 2.0).ToString(Localization.Strings.br())),
                    (1.5, Localization.Strings.FF(), (targetLux * 1.5).ToString(Localization.Strings.br())),
                    (1.2, Localization.Strings.Ff(), (targetLux * 1.2).ToString(Localization.Strings.br())),
                    (1.0, Localization.Strings.FG(), targetLux.ToString(Localization.Strings.br())),
                    (0.8, Localization.Strings.Fg(), (targetLux * 0.8).ToString(Localization.Strings.br())),
                    (0.5, Localization.Strings.FH(), (targetLux * 0.5).ToString(Localization.Strings.br())),
                    (0.0, Localization.Strings.Fh(), Localization.Strings.FI())
                };

                foreach (var (tickRatio, label, value) in ticks)
                {
                    // Ticks use the same scale as the rows: ratio 2 sits at the bar top (y 100),
                    // 1.2 at y 180, 1.0 at y 200 and 0 on the bottom edge at y 300.
                    int tickY = barTop + (int)((1.0 - tickRatio / 2.0) * barHeight);
                    graphics.DrawLine(tickPen, barX + barWidth, tickY, barX + barWidth + 8, tickY);

                    string tickText = $"{label}{Localization.Strings.Ch()}{value}{Localization.Strings.BG()}";
                    var tickTextSize = graphics.MeasureString(tickText, labelFont);
                    graphics.DrawString(tickText, labelFont, labelBrush, barX + barWidth + 15, tickY - tickTextSize.Height / 2);

                    // Only the target tick gets an extra dashed stub to the left of the bar.
                    if (Math.Abs(tickRatio - 1.0) < 0.01)
                    {
                        using (var targetPen = new Pen(Color.Black, 1))
                        {
                            targetPen.DashStyle = DashStyle.Dash;
                            graphics.DrawLine(targetPen, barX - 10, tickY, barX, tickY);
                        }
                    }
                }
            }
        }

        private static double CalculateSpacing(IEnumerable<double> values, double fallback)
        {
            // Rounding to 4 decimals merges coordinates that differ only by floating-point noise
            // before gaps are measured; 0.5, 1.5, 2.5 and 4.5 give gaps of 1, 1 and 2, so the
            // spacing is 1.
            var distinctValues = values.Select(v => Math.Round(v, 4)).Distinct().OrderBy(v => v).ToList();
            double minGap = double.MaxValue;

            for (int i = 1; i < distinctValues.Count; i++)
            {
                minGap = Math.Min(minGap, distinctValues[i] - distinctValues[i - 1]);
            }

            // With fewer than two distinct values no gap is found and the fallback is returned.
            return (minGap < double.MaxValue && minGap > 1e-6) ? minGap : fallback;
        }

        private static void DrawLightPositions(Graphics graphics, Room room, int plotLeft, int plotRight, int plotTop, int plotBottom, 
            double minX, double maxX, double minY, double maxY, int plotWidth, int plotHeight)
        {
            // Fixtures are collected from the whole document and then filtered to this room; any
            // exception leaves out the markers while the rest of the diagram still renders.
            try
            {
                // Get light fixtures in document
                var fixtures = new FilteredElementCollector(room.Document)
                    .OfCategory(BuiltInCategory.OST_LightingFixtures)
                    .WhereElementIsNotElementType();

                // Get room geometry for position check
                var roomSolid = GetRoomSolid(room);
                // Without room geometry no fixture can be tested, so none are drawn.
                if (roomSolid == null) return;

                double rangeX = maxX - minX;
                double rangeY = maxY - minY;
                
                if (rangeX == 0) rangeX = 1;
                if (rangeY == 0) rangeY = 1;

                foreach (var element in fixtures)
                {
                    // Only family instances placed by a single point can be mapped; all others are
                    // skipped.
                    if (!(element is FamilyInstance fi)) continue;
                    
                    var loc = fi.Location as LocationPoint;
                    if (loc == null) continue;

                    XYZ pos = loc.Point;

                    // Check if light is inside room bounds
                    if (IsPointInSolid(pos, roomSolid))
                    {
                        // The fixture's height is part of the containment test, so fixtures above
                        // or below the room's box are excluded. Passing fixtures are mapped like
                        // the cells, with Y flipped, but truncated to whole pixels.
                        double relX = (pos.X - minX) / rangeX;
                        double relY = (pos.Y - minY) / rangeY;

                        int markerX = plotLeft + (int)(relX * plotWidth);
                        int markerY = plotBottom - (int)(relY * plotHeight);

                        DrawLightMarker(graphics, markerX, markerY);
                    }
                }
            }
            catch
            {
                // If light detection fails, silently skip it
            }
        }

        private static void DrawLightMarker(Graphics graphics, int x, int y)
        {
            // A 12-pixel ring, an 8-pixel fill inset by 2, and an 8-pixel cross, all centred on
            // the fixture position.
            int size = 12;
            int half = size / 2;

            // Black outline
            using (var outlinePen = new Pen(Color.Black, 2))
            {
                graphics.DrawEllipse(outlinePen, x - half, y - half, size, size);
            }

            // Yellow circle
            using (var fillBrush = new SolidBrush(Color.FromArgb(200, 255, 215, 0)))
            {
                graphics.FillEllipse(fillBrush, x - half + 2, y - half + 2, size - 4, size - 4);
            }

            // Cross marker
            using (var crossPen = new Pen(Color.Black, 1))
            {
                graphics.DrawLine(crossPen, x - 4, y, x + 4, y);
                graphics.DrawLine(crossPen, x, y - 4, x, y + 4);
            }
        }

        private static Solid GetRoomSolid(Room room)
        {
            try
            {
                // Default boundary options are used; any failure returns null, which
                // DrawLightPositions treats as nothing to draw.
                var options = new SpatialElementBoundaryOptions();
                var calculator = new SpatialElementGeometryCalculator(room.Document, options);
                var results = calculator.CalculateSpatialElementGeometry(room);
                return results?.GetGeometry();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tests against the solid's axis-aligned bounding box, edges included, after its Transform
        /// has placed the box in the model; a null box counts as outside.
        /// </summary>
        private static bool IsPointInSolid(XYZ point, Solid solid)
        {
            if (solid == null) return false;

            try
            {
                var box = solid.GetBoundingBox();
                if (box == null) return false;

                Transform transform = box.Transform ?? Transform.Identity;
                XYZ min = transform.OfPoint(box.Min);
                XYZ max = transform.OfPoint(box.Max);
                return point.X >= min.X && point.X <= max.X &&
                       point.Y >= min.Y && point.Y <= max.Y &&
                       point.Z >= min.Z && point.Z <= max.Z;
            }
            catch
            {
                return false;
            }
        }
    }
}
