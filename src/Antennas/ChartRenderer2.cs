/*
 * Renders a light-distribution pattern record into PNG images. SaveRadarChart draws a 600×600
 * polar chart of up to two candela rows plotted against the vertical angles. It layers the grid,
 * axes, curves, title and legend in that order on one bitmap. SaveDataTable draws an 800×600 grid
 * of up to 8 horizontal-angle columns by 15 vertical-angle rows. Both methods create the target
 * directory and write the PNG to the given path, returning that path on success or null on
 * rejected input or any exception. The private helpers keep no state and share only the Graphics
 * object and the geometry passed to them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Antennas
{
    /// <summary>
    /// Сервис для создания диаграмм и графиков
    /// </summary>
    public class ChartRenderer2
    {
        /// <summary>
        /// Создает полярную диаграмму направленности
        /// </summary>
        public static string SaveRadarChart(AntennaPattern.PatternRecord pattern, string filePath)
        {
            // A null pattern or an empty candela table returns null and creates no file.
            if (pattern == null || pattern.CandelaTable.Count == 0)
                return null;

            try
            {
                int width = 600;
                int height = 600;
                int centerX = width / 2;
                int centerY = height / 2;
                // With a 600×600 image this gives 600/2 - 40 = 260, so the outer ring spans pixels
                // 40..560 and leaves a margin for the axis labels outside it.
                int radius = Math.Min(width, height) / 2 - 40;

                using (Bitmap bitmap = new Bitmap(width, height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Antialiasing must be set before any drawing, because it only affects shapes
                    // drawn after it, such as the rings and curves.
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    // A new Bitmap starts with transparent pixels, so clearing to white gives the
                    // saved PNG an opaque background.
                    graphics.Clear(Color.White);

                    // Рисуем полярную сетку
                    DrawPolarGrid(graphics, centerX, centerY, radius, pattern.MaxCandela);

                    // Рисуем оси
                    DrawAxes(graphics, centerX, centerY, radius);

                    // Рисуем кривые для плоскостей
                    if (pattern.CandelaTable.Count > 0)
                    {
                        // The first row uses a thicker blue pen. DrawLegend builds its first
                        // sample pen with the same colour and width, so a change here must be
                        // repeated there to keep the legend matching.
                        DrawCurve(
                            graphics,
                            centerX,
                            centerY,
                            radius,
                            pattern.VerticalAngles.ToArray(),
                            pattern.CandelaTable[0].ToArray(),
                            pattern.MaxCandela,
                            Color.FromArgb(41, 128, 185),
                            3
                        );
                    }

                    // The second curve (red, width 2) needs at least two rows. DrawLegend tests
                    // the same count, so the legend lists exactly the curves that were drawn.
                    if (pattern.CandelaTable.Count > 1)
                    {
                        // This is the middle row of the candela table. With 5 rows it is index 2;
                        // with 2 rows it is index 1, the last row.
                        int midIndex = pattern.CandelaTable.Count / 2;
                        DrawCurve(
                            graphics,
                            centerX,
                            centerY,
                            radius,
                            pattern.VerticalAngles.ToArray(),
                            pattern.CandelaTable[midIndex].ToArray(),
                            pattern.MaxCandela,
                            Color.FromArgb(231, 76, 60),
                            2
                        );
                    }

                    // Добавляем заголовок
                    DrawTitle(graphics, centerX, centerY, radius, pattern);

                    // Добавляем легенду
                    DrawLegend(graphics, pattern);

                    // Сохраняем изображение
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filePath)));
                    // The image is always encoded as PNG whatever extension filePath has. A bare
                    // file name resolves against the current directory, both in the
                    // CreateDirectory call above and here.
                    bitmap.Save(filePath, ImageFormat.Png);

                    // Returning from inside the using blocks still disposes the Graphics and the
                    // Bitmap after the file has been written.
                    return filePath;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid path, an I/O error or a GDI+ error, gives null,
                // which is the same result as rejected input, so callers can only check for a
                // non-null path.
                return null;
            }
        }

        /// <summary>
        /// Рисует полярную сетку
        /// </summary>
        private static void DrawPolarGrid(Graphics g, int centerX, int centerY, int radius, double maxIntensity)
        {
            // All pens, fonts and brushes are created per call and released by the using blocks
            // when the grid is finished.
            using (Pen gridPen = new Pen(Color.FromArgb(200, 200, 200), 1))
            using (Pen boldPen = new Pen(Color.Black, 2))
            using (Font font = new Font("Arial", 8))
            using (Brush brush = new SolidBrush(Color.Gray))
            {
                // Концентрические круги (25%, 50%, 75%, 100%)
                for (int i = 0; i <= 4; i++)
                {
                    // The multiplication runs before the integer division. For radius 260, i =
                    // 0..4 gives rings of 0, 65, 130, 195 and 260 pixels, and i = 0 draws a
                    // zero-size ellipse at the centre.
                    int r = radius * i / 4;
                    // The outermost ring is drawn bold because it marks full scale, where
                    // intensity equals maxIntensity.
                    g.DrawEllipse(i == 4 ? boldPen : gridPen, centerX - r, centerY - r, r * 2, r * 2);

                    if (i > 0)
                    {
                        // Each ring is labelled with its share of the maximum. For maxIntensity
                        // 1000 the labels are 250, 500, 750 and 1000.
                        double val = maxIntensity * i / 4.0;
                        string label = $"{val:F0} лк";
                        SizeF size = g.MeasureString(label, font);
                        // The label is centred horizontally on the point where the ring crosses
                        // the right half of the horizontal axis, 15 pixels above that axis.
                        g.DrawString(label, font, brush, centerX + r - size.Width / 2, centerY - 15);
                    }
                }
            }
        }

        /// <summary>
        /// Рисует оси
        /// </summary>
        private static void DrawAxes(Graphics g, int centerX, int centerY, int radius)
        {
            using (Pen axisPen = new Pen(Color.Gray, 1))
            using (Font font = new Font("Arial", 9, FontStyle.Bold))
            using (Brush brush = new SolidBrush(Color.Black))
            {
                // Вертикальная ось
                g.DrawLine(axisPen, centerX, centerY - radius, centerX, centerY + radius);
                
                // Горизонтальная ось
                g.DrawLine(axisPen, centerX - radius, centerY, centerX + radius, centerY);

                // Метки осей
                g.DrawString("В (Вверх)", font, brush, centerX - 10, centerY - radius - 20);
                // The four labels sit just outside the ends of the axes. The left label is shifted
                // 35 pixels left of the ring so its text does not cross the ring.
                g.DrawString("Y+", font, brush, centerX + radius + 5, centerY - 10);
                g.DrawString("В (Вниз)", font, brush, centerX - 15, centerY + radius + 5);
                g.DrawString("Y-", font, brush, centerX - radius - 35, centerY - 10);
            }
        }

        /// <summary>
        /// Рисует кривую
        /// </summary>
        private static void DrawCurve(Graphics g, int centerX, int centerY, int radius, 
            double[] gammaAngles, double[] intensities, double maxIntensity, Color color, int lineWidth)
        {
            // An empty angle list or an empty intensity list draws nothing.
            if (gammaAngles.Length == 0 || intensities.Length == 0)
                return;

            List<PointF> points = new List<PointF>();

            // If the two arrays differ in length, the extra entries of the longer one are ignored.
            for (int i = 0; i < Math.Min(gammaAngles.Length, intensities.Length); i++)
            {
                double gamma = gammaAngles[i];
                double intensity = intensities[i];
                
                // If maxIntensity is zero or negative, every point collapses to the centre. Values
                // above maxIntensity fall outside the outer ring.
                double normalized = maxIntensity > 0 ? intensity / maxIntensity : 0;
                double r = radius * normalized;

                // Конвертируем полярные координаты в декартовы
                // Угол 0° направлен вверх, поэтому используем (gamma - 90)
                double angleRad = (gamma - 90) * Math.PI / 180;
                // Screen y grows downward, so angles run clockwise from the top. Gamma 0 maps to
                // (centerX, centerY - r), gamma 90 to (centerX + r, centerY) and gamma 180 to
                // (centerX, centerY + r).
                float x = centerX + (float)(r * Math.Cos(angleRad));
                float y = centerY + (float)(r * Math.Sin(angleRad));

                points.Add(new PointF(x, y));
            }

            // DrawLines needs at least two points, so a single-sample curve is skipped.
            if (points.Count > 1)
            {
                using (Pen pen = new Pen(color, lineWidth))
                {
                    pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                    // DrawLines draws an open polyline: the last point is not joined back to the
                    // first.
                    g.DrawLines(pen, points.ToArray());
                }
            }
        }

        /// <summary>
        /// Рисует заголовок
        /// </summary>
        private static void DrawTitle(Graphics g, int centerX, int centerY, int radius, AntennaPattern.PatternRecord pattern)
        {
            using (Font titleFont = new Font("Arial", 12, FontStyle.Bold))
            using (Font subtitleFont = new Font("Arial", 9))
            using (Brush brush = new SolidBrush(Color.Black))
            {
                string title = "Кривые силы света (IES)";
                SizeF titleSize = g.MeasureString(title, titleFont);
                // The title is centred on centerX using its measured width, at y = 10. The
                // subtitle follows at y = 30.
                g.DrawString(title, titleFont, brush, centerX - titleSize.Width / 2, 10);

                string subtitle = $"{pattern.Manufacturer} - {pattern.Model}";
                SizeF subtitleSize = g.MeasureString(subtitle, subtitleFont);
                g.DrawString(subtitle, subtitleFont, brush, centerX - subtitleSize.Width / 2, 30);
            }
        }

        /// <summary>
        /// Рисует легенду
        /// </summary>
        private static void DrawLegend(Graphics g, AntennaPattern.PatternRecord pattern)
        {
            using (Font font = new Font("Arial", 8))
            using (Brush brush = new SolidBrush(Color.Black))
            using (Pen pen1 = new Pen(Color.FromArgb(41, 128, 185), 3))
            using (Pen pen2 = new Pen(Color.FromArgb(231, 76, 60), 2))
            {
                // The legend has a fixed position in the 600-pixel-high chart, and its lowest row
                // sits at y = 570.
                int legendX = 20;
                int legendY = 500;

                // Добавляем информацию о пространственном соотношении
                g.DrawString($"Cross: {pattern.TotalLumens:F1} × H", font, brush, legendX, legendY);
                g.DrawString($"Along: {pattern.InputWatts:F1} × H", font, brush, legendX, legendY + 15);
                g.DrawString($"Тип кривой Flop: {pattern.Efficacy}", font, brush, legendX, legendY + 30);

                if (pattern.CandelaTable.Count > 0)
                {
                    // Each sample line is drawn 5 pixels below its text's top edge so that the
                    // line sits roughly level with the text.
                    g.DrawLine(pen1, legendX, legendY + 50, legendX + 30, legendY + 50);
                    g.DrawString("Cross Spacing", font, brush, legendX + 35, legendY + 45);
                }

                if (pattern.CandelaTable.Count > 1)
                {
                    g.DrawLine(pen2, legendX, legendY + 70, legendX + 30, legendY + 70);
                    g.DrawString("Along Spacing", font, brush, legendX + 35, legendY + 65);
                }
            }
        }

        /// <summary>
        /// Создает изображение таблицы значений
        /// </summary>
        public static string SaveDataTable(AntennaPattern.PatternRecord pattern, string filePath)
        {
            // Only null is rejected here. Empty angle lists or an empty candela table produce an
            // image containing just the title and headers.
            if (pattern == null)
                return null;

            try
            {
                int width = 800;
                int height = 600;

                using (Bitmap bitmap = new Bitmap(width, height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);

                    // Рисуем таблицу значений
                    using (Font titleFont = new Font("Arial", 14, FontStyle.Bold))
                    using (Font labelFont = new Font("Arial", 10, FontStyle.Bold))
                    using (Font dataFont = new Font("Arial", 9))
                    using (Brush blackBrush = new SolidBrush(Color.Black))
                    using (Pen gridPen = new Pen(Color.LightGray, 1))
                    {
                        // Заголовок
                        graphics.DrawString("УГЛОВОЕ РАСПРОСТРАНЕНИЕ СВЕТА (SSD7 масса)", titleFont, blackBrush, 20, 20);

                        // Заголовки столбцов
                        int colY = 60;
                        int rowHeight = 25;
                        int colWidth = 80;

                        graphics.DrawString("Вертикальный угол", labelFont, blackBrush, 20, colY);
                        // At most 8 columns fit: the last column starts at x = 120 + 7 × 80 = 680
                        // inside the 800-pixel width.
                        int maxColumns = Math.Min(8, pattern.HorizontalAngles.Count);
                        for (int i = 0; i < maxColumns; i++)
                        {
                            string header = $"{pattern.HorizontalAngles[i]:F1}°";
                            graphics.DrawString(header, labelFont, blackBrush, 120 + i * colWidth, colY);
                        }

                        // Данные
                        int maxRows = Math.Min(15, pattern.VerticalAngles.Count);
                        // At most 15 rows fit. The last row starts at y = 85 + 14 × 25 = 435.
                        for (int i = 0; i < maxRows; i++)
                        {
                            // The first data row starts one row height below the headers, at y =
                            // 85.
                            int y = colY + rowHeight + i * rowHeight;
                            graphics.DrawString($"{pattern.VerticalAngles[i]:F1}°", dataFont, blackBrush, 20, y);

                            // The outer CandelaTable index is aligned with the horizontal-angle
                            // columns, and the inner index with the vertical-angle rows.
                            for (int j = 0; j < maxColumns && j < pattern.CandelaTable.Count; j++)
                            {
                                // A shorter candela row leaves its remaining cells blank instead of
                                // failing.
                                if (i < pattern.CandelaTable[j].Count)
                                {
                                    double intensity = pattern.CandelaTable[j][i];
                                    graphics.DrawString($"{intensity:F2}", dataFont, blackBrush, 120 + j * colWidth, y);
                                }
                            }

                            // A separator is drawn under each row, 2 pixels above the top of the
                            // next row, spanning x = 10..790.
                            graphics.DrawLine(gridPen, 10, y + rowHeight - 2, width - 10, y + rowHeight - 2);
                        }
                    }

                    // Сохраняем изображение
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filePath)));
                    // The image is saved as PNG into a directory created just before, as in
                    // SaveRadarChart.
                    bitmap.Save(filePath, ImageFormat.Png);

                    return filePath;
                }
            }
            catch (Exception ex)
            {
                // Any failure while drawing or saving returns null rather than throwing.
                return null;
            }
        }
    }
}
