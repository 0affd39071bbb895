/*
 * Draws two kinds of PNG image in memory with System.Drawing and returns the encoded bytes: a
 * two-bar comparison chart and a round status icon. The chart method derives a plot area from
 * fixed margins and scales both bars against the larger value. It then draws, in order, the title,
 * the bars, the value labels above them, the captions below them and a percentage-difference line,
 * and only then encodes the image. The icon method fills a green or red circle and draws a white
 * checkmark or cross over it. Neither method keeps state: each call creates and disposes its own
 * bitmap, graphics and drawing objects.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using RevitLightingPlugin.Models;

namespace Antennas
{
    /// <summary>
    /// Convertisseurs pour les exports
    /// </summary>
    public class ChartRenderer
    {
        /// <summary>
        /// Génère une image du graphique de flux lumineux
        /// </summary>
        public static byte[] RenderComparisonChart(double aidePhotometrique, double resultat, int width = 600, int height = 400)
        {
            // The bitmap and graphics are disposed when these blocks end, but the PNG bytes are
            // copied out first, inside the inner block. A zero or negative width or height makes
            // the Bitmap constructor throw.
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // A new Bitmap starts fully transparent, so it is cleared to white first. Without
                // this the PNG would have a transparent background.
                graphics.Clear(Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Dimensions du graphique
                int leftMargin = 80;
                int rightMargin = 40;
                int topMargin = 60;
                int bottomMargin = 80;
                // With the default 600x400 size the plot area is 480 x 260 px (600-80-40 and
                // 400-60-80), and its bottom edge is at y = 60+260 = 320.
                int chartWidth = width - leftMargin - rightMargin;
                int chartHeight = height - topMargin - bottomMargin;

                // Titre
                using (var titleFont = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
                using (var brush = new SolidBrush(Color.FromArgb(33, 37, 41)))
                {
                    string title = "Graphique comparatif";
                    var titleSize = graphics.MeasureString(title, titleFont);
                    // The title is centred horizontally from its measured width and placed at y =
                    // 20, inside the 60 px top margin.
                    graphics.DrawString(title, titleFont, brush, (width - titleSize.Width) / 2, 20);
                }

                // Calcul des échelles
                double maxValue = Math.Max(aidePhotometrique, resultat);
                // The taller bar fills 1/1.2 of the plot height, leaving room above it for its
                // value label. Example: values 400 and 500 with chartHeight 260 give scale 260/600
                // ≈ 0.433, so the bars are 173 and 216 px. Without a positive value there is no bar.
                double scale = maxValue > 0 ? chartHeight / (maxValue * 1.2) : 0; // 20% de marge

                // Barres
                int barWidth = 120;
                int barSpacing = 100;
                // The bar positions do not depend on width. Bar 1 starts at x = 80+100 = 180 and
                // bar 2 at x = 180+120+100 = 400, so bar 2 ends at x = 520.
                int barX1 = leftMargin + barSpacing;
                int barX2 = barX1 + barWidth + barSpacing;

                // The cast truncates toward zero, so a scaled height of 173.33 becomes 173 px.
                int barHeight1 = (int)(aidePhotometrique * scale);
                int barHeight2 = (int)(resultat * scale);

                // This is the shared baseline. Each bar grows upward from it, so its rectangle's
                // top is barY minus its height.
                int barY = topMargin + chartHeight;

                // Dessiner les barres
                using (var barBrush1 = new SolidBrush(Color.FromArgb(40, 167, 69))) // Vert
                using (var barBrush2 = new SolidBrush(Color.FromArgb(220, 53, 69))) // Rouge
                using (var borderPen = new Pen(Color.Black, 2))
                {
                    // Barre 1: AidePhotométrique
                    Rectangle bar1Rect = new Rectangle(barX1, barY - barHeight1, barWidth, barHeight1);
                    // The fill comes before the outline so the 2 px black border stays visible on
                    // top of the colour.
                    graphics.FillRectangle(barBrush1, bar1Rect);
                    graphics.DrawRectangle(borderPen, bar1Rect);

                    // Barre 2: Resultat
                    Rectangle bar2Rect = new Rectangle(barX2, barY - barHeight2, barWidth, barHeight2);
                    graphics.FillRectangle(barBrush2, bar2Rect);
                    graphics.DrawRectangle(borderPen, bar2Rect);
                }

                // Valeurs sur les barres
                using (var valueFont = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold))
                using (var textBrush = new SolidBrush(Color.Black))
                {
                    // The value has two decimals, with its separator taken from the current
                    // culture, followed by a localized suffix.
                    string value1 = $"{aidePhotometrique:0.00}{Localization.Strings.bS()}";
                    string value2 = $"{resultat:0.00}{Localization.Strings.bS()}";

                    var size1 = graphics.MeasureString(value1, valueFont);
                    var size2 = graphics.MeasureString(value2, valueFont);

                    // Each label is centred over its bar at x = barX + (120 - textWidth)/2 and
                    // placed 25 px above the bar's top.
                    graphics.DrawString(value1, valueFont, textBrush, barX1 + (barWidth - size1.Width) / 2, barY - barHeight1 - 25);
                    graphics.DrawString(value2, valueFont, textBrush, barX2 + (barWidth - size2.Width) / 2, barY - barHeight2 - 25);
                }

                // Labels sous les barres
                using (var labelFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Regular))
                using (var textBrush = new SolidBrush(Color.Black))
                {
                    string label1 = "Aide photométrique";
                    string label2 = "Flux estimé";

                    var labelSize1 = graphics.MeasureString(label1, labelFont);
                    var labelSize2 = graphics.MeasureString(label2, labelFont);

                    // The captions sit 10 px below the baseline, in the bottom margin, and are
                    // centred under their bars the same way.
                    graphics.DrawString(label1, labelFont, textBrush, barX1 + (barWidth - labelSize1.Width) / 2, barY + 10);
                    graphics.DrawString(label2, labelFont, textBrush, barX2 + (barWidth - labelSize2.Width) / 2, barY + 10);
                }

                // Écart
                double ecart = resultat != 0 ? (resultat - aidePhotometrique) / resultat * 100 : 0;
                // The gap is taken relative to resultat: 500 against 400 gives (500-400)/500*100 =
                // 20.00, and a zero resultat gives 0. The text is drawn green whatever its sign.
                using (var ecartFont = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Italic))
                using (var ecartBrush = new SolidBrush(Color.FromArgb(40, 167, 69)))
                {
                    string ecartText = $"{Localization.Strings.dZ()}{ecart:0.00}{Localization.Strings.dz()}";
                    var ecartSize = graphics.MeasureString(ecartText, ecartFont);
                    // The text is centred across the full image width at barY + 40, which is y =
                    // 360 by default.
                    graphics.DrawString(ecartText, ecartFont, ecartBrush, (width - ecartSize.Width) / 2, barY + 40);
                }

                // Convertir en bytes
                using (var ms = new MemoryStream())
                {
                    // The whole bitmap is encoded as PNG into the memory stream, and ToArray
                    // returns the bytes.
                    bitmap.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Génère une icône de statut (vert/rouge)
        /// </summary>
        public static byte[] RenderStatusIcon(bool success, int size = 200)
        {
            // The icon is square. The circle is inset 20 px on each side, so it is 160 px across
            // at the default size of 200.
            using (var bitmap = new Bitmap(size, size))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Cercle
                using (var brush = new SolidBrush(success ? Color.FromArgb(40, 167, 69) : Color.FromArgb(220, 53, 69)))
                {
                    graphics.FillEllipse(brush, 20, 20, size - 40, size - 40);
                }

                // Symbole
                using (var pen = new Pen(Color.White, 15))
                {
                    // Round caps give the 15 px strokes rounded ends.
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;

                    // With integer division at size 200, the checkmark runs through (66,100),
                    // (90,133) and (143,66).
                    if (success)
                    {
                        // Coche ✓
                        Point[] checkmark = new Point[]
                        {
                            new Point(size / 3, size / 2),
                            new Point(size / 2 - 10, size * 2 / 3),
                            new Point(size * 2 / 3 + 10, size / 3)
                        };
                        graphics.DrawLines(pen, checkmark);
                    }
                    else
                    {
                        // Croix ✗
                        graphics.DrawLine(pen, size / 3, size / 3, size * 2 / 3, size * 2 / 3);
                        // This second diagonal mirrors the first one. At size 200, one runs from
                        // (66,66) to (133,133) and the other from (133,66) to (66,133).
                        graphics.DrawLine(pen, size * 2 / 3, size / 3, size / 3, size * 2 / 3);
                    }
                }

                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }
    }
}
