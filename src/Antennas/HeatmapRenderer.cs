/*
 * Renders a list of light measurement points as a PNG image of a shaded 3D surface, seen from a 30
 * degree isometric angle, with a colour legend, a title and summary figures. RenderHeatmap drives
 * the whole job. PrepareGrid turns the points into a rectangular matrix with NaN for missing
 * cells, and a projection closure built from the data bounds maps world X, Y and a height in
 * pixels to screen points. The helpers draw the floor, axes, surface quads and legend onto one
 * Graphics in that order, so later layers cover earlier ones. GetColor is shared by the surface
 * and the legend, so both use the same colour bands relative to the design value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using App.Folders;
using Localization;

namespace Antennas
{
    /// <summary>
    /// Isometric 3D visualization engine for lighting data.
    /// Converts light point data into an isometric 3D heatmap rendering.
    /// </summary>
    public static class HeatmapRenderer
    {
        // Isometric projection constants
        private const int IsometricAngle = 30; // degrees
        
        /// <summary>
        /// Generate isometric 3D visualization.
        /// </summary>
        /// <param name="lightData">Light measurement points</param>
        /// <param name="roomName">Room name for display</param>
        /// <param name="designValue">Design illuminance for color scaling</param>
        /// <param name="outputPath">Output file path</param>
        /// <param name="width">Image width (default 1200)</param>
        /// <param name="height">Image height (default 1600)</param>
        /// <returns>Path to generated visualization</returns>
        public static string RenderHeatmap(List<PointPair> lightData, string roomName, double designValue, 
            string outputPath, int width = 1200, int height = 1600)
        {
            // Null or empty input returns null before any drawing or file work; PrepareGrid needs
            // at least one point because it calls First and Last on the value lists.
            if (lightData == null || lightData.Count == 0)
            {
                return null;
            }

            // Everything from grid building to saving runs inside this try, so a failure such as
            // an unwritable path or an invalid image size ends in the same null result as empty
            // input.
            try
            {
                // 1. Prepare grid data matrix
                var (gridData, xCount, yCount, minX, minY, maxX, maxY) = PrepareGrid(lightData);
                
                // 2. Isometric projection parameters
                double angleRad = IsometricAngle * Math.PI / 180.0;
                
                // With 30 degrees the cosine is about 0.866 and the sine is 0.5, so one unit along
                // X or Y moves a point 0.866 units sideways and 0.5 units down before scaling.
                double cosAngle = Math.Cos(angleRad);
                double sinAngle = Math.Sin(angleRad);
                
                // Calculate data ranges
                double dataWidth = maxX - minX;
                double dataHeight = maxY - minY;
                // The largest lux value across all points is mapped to maxZ pixels; for example, a
                // maximum of 800 gives a heightScale of 0.15, so a 400 lux cell rises 60 pixels.
                // When the maximum is zero or negative, heightScale is 0 and the surface lies flat
                // on the floor.
                double maxValue = lightData.Max(a => a.Lux());
                double maxZ = 120.0; // Maximum height of the surface in pixels
                double heightScale = maxValue > 0 ? maxZ / maxValue : 0;
                
                // 3. Calculate scale and margins
                int sideMargin = 150;
                int verticalMargin = 80;
                int topMargin = 100;
                int legendWidth = 200;
                
                // Available space
                int availableWidth = width - 2 * sideMargin - legendWidth;
                // The legend column on the right takes legendWidth out of the horizontal space,
                // and topMargin leaves room for the title and statistics drawn at y 20 and 50; the
                // default 1200 by 1600 leaves 700 by 1340 logical pixels.
                int availableHeight = height - 2 * verticalMargin - topMargin;
                
                // Calculate projected dimensions to ensure everything fits
                double projectedWidth = (dataWidth + dataHeight) * cosAngle;
                // Because the X and Y axes lean in opposite directions, both the width and the
                // height of the projected diamond depend on the sum of the two sides; a 10 by 10
                // room gives 17.32 by 10 units.
                double projectedHeight = (dataWidth + dataHeight) * sinAngle;
                
                // Scale to fit available space
                // Ensure projectedWidth and Height are not zero
                double scaleX = availableWidth / (projectedWidth > 0 ? projectedWidth : 1);
                // maxZ is subtracted so the tallest column still fits. Continuing the example,
                // scaleX is 700 / 17.32 ≈ 40.4 and scaleY is 1220 / 10 = 122, so the smaller 40.4
                // is used on both axes and the shape is not distorted. A single point gives a zero
                // projected size, which the guards replace by 1.
                double scaleY = (availableHeight - maxZ) / (projectedHeight > 0 ? projectedHeight : 1);
                double scale = Math.Min(scaleX, scaleY);
                
                // Calculate final centering offsets incorporating the scale
                double finalProjectedWidth = projectedWidth * scale;
                double finalProjectedHeight = projectedHeight * scale;
                
                // Projected x runs from minus dataHeight·cos·scale at the far Y corner to
                // dataWidth·cos·scale at the far X corner, so adding the dataHeight term moves the
                // leftmost corner to the start of the centred space.
                int projectedOffsetX = sideMargin + (int)((availableWidth - finalProjectedWidth) / 2.0 + (dataHeight * cosAngle * scale));
                // The surface can rise up to maxZ pixels above the floor diamond, so the combined
                // height finalProjectedHeight + maxZ is centred, and the origin is pushed down by
                // maxZ so the highest peak stays below the title area.
                int projectedOffsetY = topMargin + verticalMargin + (int)((availableHeight - (finalProjectedHeight + maxZ)) / 2.0 + (maxZ));
                
                // Isometric projection (Z is given in pixels)
                Func<double, double, double, PointF> project = (worldX, worldY, worldZ) =>
                {
                    // Coordinates are made relative to the data minimum so that the corner (minX,
                    // minY) lands on the offsets. X moves right and down, Y moves left and down,
                    // and the height is subtracted because screen y grows downward.
                    double dataX = worldX - minX;
                    double dataY = worldY - minY;
                    float isoX = (float)((dataX - dataY) * cosAngle * scale) + projectedOffsetX;
                    float isoY = (float)((dataX + dataY) * sinAngle * scale) - (float)worldZ + projectedOffsetY;
                    return new PointF(isoX, isoY);
                };
                
                // Create render surface
                using (Bitmap bitmap = new Bitmap(width * 2, height * 2))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // The bitmap is twice the requested size and the Graphics is scaled by 2.
                        // All drawing therefore uses logical width by height coordinates, while
                        // the saved PNG holds 2×width by 2×height pixels for sharper edges and
                        // text.
                        g.ScaleTransform(2f, 2f);
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        
                        // Background
                        using (LinearGradientBrush bgBrush = new LinearGradientBrush(
                            new Rectangle(0, 0, width, height),
                            Color.White, Color.FromArgb(240, 240, 240),
                            LinearGradientMode.Vertical))
                        {
                            // The gradient runs from white at the top to light gray at the bottom
                            // and is drawn first, so every other layer sits on top of it.
                            g.FillRectangle(bgBrush, 0, 0, width, height);
                        }
                        
                        // Draw floor
                        DrawFloor(g, project, dataWidth, dataHeight, minX, minY);
                        
                        // Draw coordinate axes
                        DrawAxes(g, project, dataWidth, dataHeight, minX, minY);
                        
                        // Sort and draw quads (from back to front, for handling 3D occlusion): rows
                        // and columns of small Y and X lie at the back, higher on the screen.
                        for (int y = 0; y < yCount - 1; y++)
                        {
                            // Cells exist only between neighbours, so a grid with a single row or
                            // column draws no quads, and the divisions by xCount − 1 and yCount −
                            // 1 below never run with a zero divisor.
                            for (int x = 0; x < xCount - 1; x++)
                            {
                                // The corners are read around the cell as (x,y), (x+1,y),
                                // (x+1,y+1), (x,y+1), so the polygon built from them does not
                                // cross itself.
                                double v1 = gridData[x, y];
                                double v2 = gridData[x + 1, y];
                                double v3 = gridData[x + 1, y + 1];
                                double v4 = gridData[x, y + 1];
                                
                                // Skip quads with invalid data
                                if (double.IsNaN(v1) || double.IsNaN(v2) || 
                                    double.IsNaN(v3) || double.IsNaN(v4))
                                    continue;
                                
                                // World coordinates of quad vertices
                                double wx1 = minX + (x) * (dataWidth / (xCount - 1));
                                // Vertex positions are spread evenly between the minimum and the
                                // maximum by index rather than read from the distinct value lists,
                                // so unevenly spaced measurement positions are drawn on an even
                                // grid.
                                double wx2 = minX + (x + 1) * (dataWidth / (xCount - 1));
                                double wy1 = minY + (y) * (dataHeight / (yCount - 1));
                                double wy2 = minY + (y + 1) * (dataHeight / (yCount - 1));
                                
                                // Height mapping (Z coordinate)
                                double z1 = v1 * heightScale;
                                double z2 = v2 * heightScale;
                                double z3 = v3 * heightScale;
                                double z4 = v4 * heightScale;
                                
                                // Isometric projection
                                PointF p1 = project(wx1, wy1, z1);
                                PointF p2 = project(wx2, wy1, z2);
                                PointF p3 = project(wx2, wy2, z3);
                                PointF p4 = project(wx1, wy2, z4);
                                
                                // Choose color based on average of four corners
                                double avgValue = (v1 + v2 + v3 + v4) / 4.0;
                                // The cell colour uses the mean of its four corners. With a design
                                // value of 500, corners of 400, 500, 600 and 700 average 550, a
                                // ratio of 1.1, which GetColor turns into about (113, 236, 13).
                                Color quadColor = GetColor(avgValue, designValue);
                                
                                // Draw quad (fill + border)
                                PointF[] points = { p1, p2, p3, p4 };
                                using (SolidBrush brush = new SolidBrush(quadColor))
                                {
                                    g.FillPolygon(brush, points);
                                }
                                // A translucent dark outline separates neighbouring cells without
                                // hiding their colour; a new brush and pen are created and
                                // disposed for each cell.
                                using (Pen pen = new Pen(Color.FromArgb(80, 0, 0, 0), 1f))
                                {
                                    g.DrawPolygon(pen, points);
                                }
                            }
                        }
                        
                        // Draw corner height lines
                        using (Pen gridPen = new Pen(Color.FromArgb(140, 90, 90, 90), 1f))
                        {
                            gridPen.DashStyle = DashStyle.Dash;
                            // The four grid corners get dashed vertical lines from the floor up to
                            // their surface height; a corner with no measurement (NaN) gets no
                            // line.
                            var corners = new[] {
                                (0, 0), (xCount - 1, 0), (xCount - 1, yCount - 1), (0, yCount - 1)
                            };
                            
                            foreach (var (x, y) in corners)
                            {
                                double value = gridData[x, y];
                                if (!double.IsNaN(value))
                                {
                                    // The ternaries cover a grid with one row or column, where the
                                    // spacing divisor would be zero; in that case some corners
                                    // coincide and the same line is drawn more than once.
                                    double wx = minX + (xCount > 1 ? x * dataWidth / (xCount - 1) : 0);
                                    double wy = minY + (yCount > 1 ? y * dataHeight / (yCount - 1) : 0);
                                    double wz = value * heightScale;
                                    
                                    PointF p1 = project(wx, wy, 0);
                                    PointF p2 = project(wx, wy, wz);
                                    g.DrawLine(gridPen, p1, p2);
                                }
                            }
                        }
                        
                        // Draw color legend
                        DrawLegend(g, designValue, width, height);
                        
                        // Draw title
                        using (Font titleFont = new Font(Strings.t(), 16, FontStyle.Bold))
                        using (SolidBrush titleBrush = new SolidBrush(Color.Black))
                        {
                            // The title is centred by measuring it in the logical coordinate space
                            // set by ScaleTransform, so the factor of 2 does not enter the
                            // calculation.
                            string title = Strings.Fi() + roomName;
                            SizeF titleSize = g.MeasureString(title, titleFont);
                            g.DrawString(title, titleFont, titleBrush, (width - titleSize.Width) / 2, 20);
                        }
                        
                        // Draw statistics
                        using (Font statsFont = new Font(Strings.t(), 10f))
                        using (SolidBrush statsBrush = new SolidBrush(Color.DarkGray))
                        {
                            // The statistics come from the raw point list rather than the grid, so
                            // points that fell into the same grid cell each still count here.
                            double avg = lightData.Average(a => a.Lux());
                            double min = lightData.Min(a => a.Lux());
                            double max = lightData.Max(a => a.Lux());
                            
                            string stats = Strings.Fb() + avg.ToString(Strings.br()) +
                                Strings.FC() + min.ToString(Strings.br()) +
                                Strings.Fc() + max.ToString(Strings.br()) +
                                Strings.bY();
                            SizeF statsSize = g.MeasureString(stats, statsFont);
                            g.DrawString(stats, statsFont, statsBrush, (width - statsSize.Width) / 2, 50);
                        }
                        
                        // Save as PNG
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputPath)));
                        // GetFullPath turns a bare file name into a path that has a directory, so
                        // GetDirectoryName returns a folder to create; CreateDirectory does
                        // nothing when the folder already exists.
                        bitmap.Save(outputPath, System.Drawing.Imaging.ImageFormat.Png);
                        
                        // Returning from inside the using blocks still disposes the Graphics and
                        // the bitmap, after the file has been written.
                        return outputPath;
                    }
                }
            }
            catch
            {
                // Callers get null both for empty input and for any exception, so the result alone
                // does not tell them which one happened.
                return null;
            }
        }
        
        /// <summary>
        /// Prepare grid data.
        /// </summary>
        private static (double[,] gridData, int xCount, int yCount, 
            double minX, double minY, double maxX, double maxY) PrepareGrid(List<PointPair> lightData)
        {
            // Extract unique X, Y coordinates
            var distinctX = lightData.Select(a => Math.Round(a.X(), 3)).Distinct().OrderBy(x => x).ToList();
            // The values from X() and Y() are rounded to three decimals before Distinct, so
            // readings that differ only beyond that place share one grid column or row. The sorted
            // lists set each position's index, and their ends give the bounds.
            var distinctY = lightData.Select(a => Math.Round(a.Y(), 3)).Distinct().OrderBy(y => y).ToList();
            
            int xCount = distinctX.Count;
            int yCount = distinctY.Count;
            
            double minX = distinctX.First();
            double maxX = distinctX.Last();
            double minY = distinctY.First();
            double maxY = distinctY.Last();
            
            // Create grid matrix
            double[,] gridData = new double[xCount, yCount];
            for (int i = 0; i < xCount; i++)
            {
                for (int j = 0; j < yCount; j++)
                {
                    // Every cell starts as NaN, so combinations with no measured point can be
                    // recognised later and their quads skipped.
                    gridData[i, j] = double.NaN;
                }
            }
            
            // Populate grid data
            foreach (var point in lightData)
            {
                // The same rounding is applied as when the lists were built, so IndexOf finds the
                // value. IndexOf is a linear search, so this loop grows with the number of points
                // times the number of distinct values.
                int xIndex = distinctX.IndexOf(Math.Round(point.X(), 3));
                int yIndex = distinctY.IndexOf(Math.Round(point.Y(), 3));
                
                if (xIndex >= 0 && yIndex >= 0)
                {
                    // When two points round to the same pair of positions, the later one in the
                    // list overwrites the earlier one.
                    gridData[xIndex, yIndex] = point.Lux();
                }
            }
            
            // RenderHeatmap uses maxX and maxY only through the spans they form with minX and
            // minY.
            return (gridData, xCount, yCount, minX, minY, maxX, maxY);
        }
        
        /// <summary>
        /// Draw floor.
        /// </summary>
        private static void DrawFloor(Graphics g, Func<double, double, double, PointF> project,
            double dataWidth, double dataHeight, double minX, double minY)
        {
            // World floor coordinates (Z=0)
            PointF p1 = project(minX, minY, 0);
            // The floor is the full data rectangle at height zero. It is drawn before the surface,
            // so the quads paint over it.
            PointF p2 = project(minX + dataWidth, minY, 0);
            PointF p3 = project(minX + dataWidth, minY + dataHeight, 0);
            PointF p4 = project(minX, minY + dataHeight, 0);
            
            PointF[] floor = { p1, p2, p3, p4 };
            
            // Alpha 100 keeps the gray fill translucent over the background gradient.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(100, 200, 200, 200)))
            {
                g.FillPolygon(brush, floor);
            }
            
            using (Pen pen = new Pen(Color.Gray, 2f))
            {
                g.DrawPolygon(pen, floor);
            }
        }
        
        /// <summary>
        /// Draw coordinate axes.
        /// </summary>
        private static void DrawAxes(Graphics g, Func<double, double, double, PointF> project,
            double dataWidth, double dataHeight, double minX, double minY)
        {
            // X-axis (red)
            PointF origin = project(minX, minY, 0);
            // Both axes start at the projected (minX, minY) corner and run along the floor edges
            // to the far X and far Y corners, so they match the floor outline.
            PointF xAxis = project(minX + dataWidth, minY, 0);
            
            using (Pen xPen = new Pen(Color.FromArgb(150, 255, 0, 0), 2f) { EndCap = LineCap.ArrowAnchor })
            {
                g.DrawLine(xPen, origin, xAxis);
            }
            
            using (Font labelFont = new Font(Strings.t(), 9, FontStyle.Bold))
            using (SolidBrush brush = new SolidBrush(Color.Red))
            {
                // The X label sits right of its arrow tip, and the Y label is drawn 35 pixels to
                // the left because the Y axis points down-left on screen.
                g.DrawString(Strings.FJ(), labelFont, brush, xAxis.X + 5, xAxis.Y - 10);
            }
            
            // Y-axis (green)
            PointF yAxis = project(minX, minY + dataHeight, 0);
            
            using (Pen yPen = new Pen(Color.FromArgb(150, 0, 150, 0), 2f) { EndCap = LineCap.ArrowAnchor })
            {
                g.DrawLine(yPen, origin, yAxis);
            }
            
            using (Font labelFont = new Font(Strings.t(), 9, FontStyle.Bold))
            using (SolidBrush brush = new SolidBrush(Color.Green))
            {
                g.DrawString(Strings.Fj(), labelFont, brush, yAxis.X - 35, yAxis.Y - 5);
            }
        }
        
        /// <summary>
        /// Draw color legend.
        /// </summary>
        private static void DrawLegend(Graphics g, double designValue, int imageWidth, int imageHeight)
        {
            // The legend sits 180 logical pixels from the right edge, inside the 200 pixel column
            // that RenderHeatmap kept free, with a fixed top at 150.
            int legendX = imageWidth - 180;
            int legendY = 150;
            int legendWidth = 25;
            int legendHeight = 250;
            
            // Legend background
            using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
            {
                // The white panel extends 10 pixels left of the bar and 40 pixels above it, to
                // hold the two title lines.
                g.FillRectangle(bgBrush, legendX - 10, legendY - 40, 160, legendHeight + 50);
            }
            
            // Legend title
            using (Font titleFont = new Font(Strings.t(), 10, FontStyle.Bold))
            using (SolidBrush titleBrush = new SolidBrush(Color.Black))
            {
                g.DrawString(Strings.ep(), titleFont, titleBrush, legendX, legendY - 30);
                g.DrawString(Strings.FK(), titleFont, titleBrush, legendX, legendY - 15);
            }
            
            // Color gradient bar
            for (int i = 0; i < legendHeight; i++)
            {
                // Each of the 250 rows is one horizontal line. Row 0 maps to twice the design
                // value and the last row to just above zero, so high values are at the top; with a
                // design value of 500, row 125 gives a ratio of 0.5 and a value of 500.
                double ratio = 1.0 - (double)i / legendHeight;
                double value = ratio * 2.0 * designValue;
                Color color = GetColor(value, designValue);
                
                using (Pen pen = new Pen(color, 1))
                {
                    g.DrawLine(pen, legendX, legendY + i, legendX + legendWidth, legendY + i);
                }
            }
            
            // Border
            using (Pen borderPen = new Pen(Color.Black, 2))
            {
                g.DrawRectangle(borderPen, legendX, legendY, legendWidth, legendHeight);
            }
            
            // Scale labels
            using (Font labelFont = new Font(Strings.t(), 8))
            using (SolidBrush labelBrush = new SolidBrush(Color.Black))
            using (Pen tickPen = new Pen(Color.Black, 2))
            {
                // Each entry puts a tick at a multiple of the design value; the 0.0 entry uses
                // fixed text instead of a formatted number.
                var labels = new (double ratio, string prefix, string value)[]
                {
                    (2.0, Strings.Fe(), (designValue * 2.0).ToString(Strings.br())),
                    (1.5, Strings.FF(), (designValue * 1.5).ToString(Strings.br())),
                    (1.2, Strings.Ff(), (designValue * 1.2).ToString(Strings.br())),
                    (1.0, Strings.FG(), designValue.ToString(Strings.br())),
                    (0.8, Strings.Fg(), (designValue * 0.8).ToString(Strings.br())),
                    (0.5, Strings.FH(), (designValue * 0.5).ToString(Strings.br())),
                    (0.0, Strings.Fh(), Strings.FI())
                };
                
                foreach (var (ratio, prefix, value) in labels)
                {
                    // Ticks use the same mapping as the bar, with ratio/2 of the full height
                    // measured from the bottom. For ratio 1.5 and height 250, tickY is legendY +
                    // 62; ratio 2 lands on the top edge and 0 on the bottom edge.
                    int tickY = legendY + (int)((1.0 - ratio / 2.0) * legendHeight);
                    
                    // Ticks
                    g.DrawLine(tickPen, legendX + legendWidth, tickY, legendX + legendWidth + 5, tickY);
                    
                    // Text
                    string text = prefix + Strings.Ch() + value + Strings.BG();
                    SizeF textSize = g.MeasureString(text, labelFont);
                    // Subtracting half the measured text height centres each label vertically on
                    // its tick.
                    g.DrawString(text, labelFont, labelBrush, legendX + legendWidth + 8, tickY - textSize.Height / 2);
                    
                    // Design value baseline
                    if (Math.Abs(ratio - 1.0) < 0.01)
                    {
                        // The tolerance picks out the design value entry without relying on exact
                        // floating-point equality, and a short dashed mark is drawn left of the
                        // bar at that height.
                        using (Pen dashPen = new Pen(Color.Black, 1f) { DashStyle = DashStyle.Dash })
                        {
                            g.DrawLine(dashPen, legendX - 10, tickY, legendX, tickY);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Calculate color based on proportion.
        /// </summary>
        private static Color GetColor(double value, double designValue)
        {
            // The ratio to the design value is clamped to 0–2, so readings at twice the design
            // value or more share one colour and negative ratios share the darkest red. For
            // example, 300 against 500 gives 0.6.
            double designRatio = Math.Max(0, Math.Min(2.0, value / designValue));
            
            int r, g, b;
            
            // Five bands blend linearly between fixed colours at ratios 0, 0.5, 0.8, 1.0, 1.3 and
            // 2.0, and each band ends on the colour the next one starts with, so the scale has no
            // jumps.
            if (designRatio < 0.5)
            {
                // Below half the design value the colour moves from dark red (139, 0, 0) to
                // orange-red (255, 69, 0).
                double ratio = designRatio / 0.5;
                r = (int)(139 + ratio * 116);
                g = (int)(ratio * 69);
                b = 0;
            }
            else if (designRatio < 0.8)
            {
                // From 0.5 to 0.8 green rises until yellow-orange (255, 200, 0). The example ratio
                // of 0.6 adds (0.1 / 0.3) × 131 ≈ 43 green, giving (255, 112, 0).
                double ratio = (designRatio - 0.5) / 0.3;
                r = 255;
                g = (int)(69 + ratio * 131);
                b = 0;
            }
            else if (designRatio < 1.0)
            {
                // Approaching the design value, red falls and green rises to reach yellow-green
                // (150, 255, 0).
                double ratio = (designRatio - 0.8) / 0.2;
                r = (int)(255 - ratio * 105);
                g = (int)(200 + ratio * 55);
                b = 0;
            }
            else if (designRatio < 1.3)
            {
                // Just above the design value the colour darkens, reaching green (40, 200, 40) at
                // a ratio of 1.3.
                double ratio = (designRatio - 1.0) / 0.3;
                r = (int)(150 - ratio * 110);
                g = (int)(255 - ratio * 55);
                b = (int)(ratio * 40);
            }
            else
            {
                // Since designRatio is at most 2, this ratio reaches at most 1, giving (20, 150, 60) at
                // twice the design value.
                double ratio = Math.Min(1, (designRatio - 1.3) / 0.7);
                r = (int)(40 - ratio * 20);
                g = (int)(200 - ratio * 50);
                b = (int)(40 + ratio * 20);
            }
            
            // The final clamp keeps each channel within 0–255, the range Color.FromArgb accepts.
            return Color.FromArgb(
                Math.Max(0, Math.Min(255, r)),
                Math.Max(0, Math.Min(255, g)),
                Math.Max(0, Math.Min(255, b))
            );
        }
    }
}
