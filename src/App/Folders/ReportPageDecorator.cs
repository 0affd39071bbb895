/*
 * Draws a header and footer on each PDF page as an iTextSharp page event: once registered on a
 * PdfWriter, OnEndPage runs as each page is finished and paints onto the writer's direct content.
 * The constructor prepares the footer text and the three fonts once. AddHeader places an optional
 * logo, a two-colour title with an underline, and an embossed caption at the right, while
 * OnEndPage adds a three-column footer with title, date and page number. Logo and title font come
 * from ThemeHelper; if reading them fails, the page gets no logo and a non-embedded title font.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Antennas;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Strings = Localization.Strings;

namespace App.Folders
{
    /// <summary>
    /// Класс для добавления колонтитулов (шапка и подвал) в PDF отчеты
    /// </summary>
    public class ReportPageDecorator : PdfPageEventHelper
    {
        private string _footerTitle;
        private string _reportDate;
        private Font _footerFont;
        private BaseFont _titleBaseFont;
        private BaseFont _footerBaseFont;
        private BaseFont _captionBaseFont;

        /// <summary>
        /// RGB components from 0 to 255; ShadowColor, HighlightColor and MutedGrayColor together
        /// produce the embossed caption.
        /// </summary>
        private static readonly BaseColor AccentColor = new BaseColor(29, 78, 216);
        private static readonly BaseColor TitleColor = new BaseColor(17, 24, 39);
        private static readonly BaseColor MutedGrayColor = new BaseColor(140, 146, 156);
        private static readonly BaseColor HighlightColor = new BaseColor(220, 223, 228);
        private static readonly BaseColor ShadowColor = new BaseColor(70, 74, 84);

        /// <summary>
        /// The project number is appended to the footer title only when it is not blank.
        /// </summary>
        public ReportPageDecorator(string projectName, string reportDate, string projectNumber = "")
        {
            // Example: project "A" with number "12" gives "A" + Strings.JJ() + "12", while a null,
            // empty or blank number leaves just "A".
            _footerTitle = string.IsNullOrWhiteSpace(projectNumber) ? projectName : projectName + Strings.JJ() + projectNumber;
            _reportDate = reportDate;
            
            // Fonts are created once here and reused on every page.
            BaseFont baseFontFooter = PdfReport.LoadBaseFont(Strings.Jj(), Strings.JK());
            _footerFont = new Font(baseFontFooter, 8f, Font.NORMAL, BaseColor.Gray);
            _footerBaseFont = baseFontFooter;
            
            _captionBaseFont = PdfReport.LoadBaseFont(Strings.Jk(), Strings.JL());
            
            try
            {
                // The third argument embeds the theme font in the PDF; if ThemeHelper or the font
                // file fails, the catch builds a font by name without embedding it.
                _titleBaseFont = BaseFont.CreateFont(TitleFontPath(), Strings.Jl(), true);
            }
            catch
            {
                _titleBaseFont = BaseFont.CreateFont(Strings.JL(), Strings.Jl(), false);
            }
        }

        /// <summary>
        /// ThemeHelper is a WPF class: it is read only here, inside the callers' try blocks, so the
        /// report is still written where WPF is absent (the fallbacks then apply).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TitleFontPath()
        {
            return ThemeHelper.ReportTitleFontPath;
        }

        /// <summary>
        /// Kept separate and not inlined for the same reason as TitleFontPath; AddHeader calls it
        /// inside a try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string LogoPath()
        {
            return ThemeHelper.ReportLogoPath;
        }

        /// <summary>
        /// Обработчик события окончания страницы - добавляет шапку и подвал
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            // The header comes first, then the footer, and both are drawn over the page's content.
            base.OnEndPage(writer, document);
            AddHeader(writer, document);
            // The width is the page minus 80 points, matching the 40-point x offset below to leave
            // 40 points on each side; on an A4 page (595 pt) that is 515 pt, split into three
            // equal columns.
            PdfPTable footerTable = new PdfPTable(3)
            {
                TotalWidth = document.PageSize.Width - 80f
            };
            footerTable.SetWidths(new float[] { 1f, 1f, 1f });
            
            PdfPCell cell1 = new PdfPCell(new Phrase(_footerTitle, _footerFont))
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_LEFT
            };
            footerTable.AddCell(cell1);
            
            PdfPCell cell2 = new PdfPCell(new Phrase(_reportDate + Strings.JM(), _footerFont))
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            footerTable.AddCell(cell2);
            
            // writer.PageNumber is the page being finished; no total page count is shown.
            PdfPCell cell3 = new PdfPCell(new Phrase($"{Strings.Jm()}{writer.PageNumber}", _footerFont))
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_RIGHT
            };
            footerTable.AddCell(cell3);
            
            // Rows 0 to -1 means all rows; y = 30 is the table's top edge measured from the page
            // bottom, so the footer sits in the bottom margin.
            footerTable.WriteSelectedRows(0, -1, 40f, 30f, writer.DirectContent);
        }

        /// <summary>
        /// Добавление шапки с логотипом, названием и подписью справа
        /// </summary>
        private void AddHeader(PdfWriter writer, Document document)
        {
            PdfContentByte pdfContentByte = writer.DirectContent;
            float height = document.PageSize.Height;
            float leftMargin = document.LeftMargin;
            float logoSpacing = 16f;
            float logoSize = 40f;
            float logoWidth = logoSize;
            // The logo box is 40 points high and sits 16 points below the top edge, so on an
            // 842-point A4 page its bottom is at 786.
            float logoBottomY = height - logoSpacing - logoSize;
            
            try
            {
                string logoPath = LogoPath();
                // A missing file or a failing image load leaves logoWidth at 40, so the title
                // keeps the same position it would have with a square logo.
                if (File.Exists(logoPath))
                {
                    Image logo = Image.GetInstance(logoPath);
                    // Scales the width to keep the aspect ratio at 40 points high, so a 200×100
                    // image becomes 80×40.
                    logoWidth = logo.Width * (logoSize / logo.Height);
                    logo.ScaleToFit(logoWidth, logoSize);
                    logo.SetAbsolutePosition(leftMargin, logoBottomY);
                    pdfContentByte.AddImage(logo);
                }
            }
            catch
            {
            }

            float titleFontSize = 24f;
            float titleX = leftMargin + logoWidth + 10f;
            // Centres the 24-point text on the logo box and raises it by 4: 786 + (40 − 24)/2 + 4
            // = 798.
            float titleY = logoBottomY + (logoSize - titleFontSize) / 2f + 4f;
            // SaveState and RestoreState keep the fill, stroke and line width set below from
            // leaking into content drawn afterwards.
            pdfContentByte.SaveState();
            pdfContentByte.BeginText();
            pdfContentByte.SetFontAndSize(_titleBaseFont, titleFontSize);
            pdfContentByte.SetColorFill(TitleColor);
            pdfContentByte.ShowTextAligned(PdfContentByte.ALIGN_LEFT, Strings.dG(), titleX, titleY, 0f);
            pdfContentByte.EndText();
            
            // The second part starts exactly where the first ends, measured in the same font and
            // size, so both read as one title in two colours.
            float firstPartWidth = _titleBaseFont.GetWidthPoint(Strings.dG(), titleFontSize);
            pdfContentByte.BeginText();
            pdfContentByte.SetFontAndSize(_titleBaseFont, titleFontSize);
            pdfContentByte.SetColorFill(AccentColor);
            pdfContentByte.ShowTextAligned(PdfContentByte.ALIGN_LEFT, Strings.dg(), titleX + firstPartWidth, titleY, 0f);
            pdfContentByte.EndText();

            float rightX = document.PageSize.Width;
            float rightMargin = document.RightMargin;
            float underlineY = titleY - 8f;
            float rightTextFontSize = 10f;
            string rightText = Strings.dH();
            float rightTextWidth = _captionBaseFont.GetWidthPoint(rightText, rightTextFontSize);
            // The underline stops 12 points left of the right-aligned caption, which ends at the
            // right margin.
            float rightLineEndX = rightX - rightMargin - rightTextWidth - 12f;

            pdfContentByte.SetLineWidth(1f);
            pdfContentByte.SetColorStroke(BaseColor.Black);
            pdfContentByte.MoveTo(titleX, underlineY);
            pdfContentByte.LineTo(rightLineEndX, underlineY);
            pdfContentByte.Stroke();

            float textX = rightX - rightMargin;
            // The caption sits just below the underline: underlineY − 5 + 2, which is 3 points
            // lower.
            float textY = underlineY - rightTextFontSize / 2f + 2f;
            // Drawing order makes the embossing: a dark copy shifted right and down, a light copy
            // shifted left and up, then the grey text on top, covering both except for a 0.4-point
            // edge.
            float offset = 0.4f;

            pdfContentByte.BeginText();
            pdfContentByte.SetFontAndSize(_captionBaseFont, rightTextFontSize);
            pdfContentByte.SetColorFill(ShadowColor);
            pdfContentByte.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, rightText, textX + offset, textY - offset, 0f);
            pdfContentByte.EndText();

            pdfContentByte.BeginText();
            pdfContentByte.SetFontAndSize(_captionBaseFont, rightTextFontSize);
            pdfContentByte.SetColorFill(HighlightColor);
            pdfContentByte.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, rightText, textX - offset, textY + offset, 0f);
            pdfContentByte.EndText();

            pdfContentByte.BeginText();
            pdfContentByte.SetFontAndSize(_captionBaseFont, rightTextFontSize);
            pdfContentByte.SetColorFill(MutedGrayColor);
            pdfContentByte.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, rightText, textX, textY, 0f);
            pdfContentByte.EndText();
            pdfContentByte.RestoreState();
        }
    }
}
