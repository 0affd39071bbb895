/*
 * Builds a multi-section PDF report from a list of ReviewItem rooms using iTextSharp. Generate
 * opens a Document and a PdfWriter on the output path. It then writes, in a fixed order, a cover
 * page, a table of contents, a summary, one detail block per room, an energy section and a
 * warnings section, each starting on a new page. The table of contents holds empty PdfTemplate
 * placeholders: each section records its page through MarkSection, and FillPageNumbers draws those
 * numbers into the placeholders just before the document closes. Fonts are prepared in the
 * constructor, and every Add* helper writes straight into the shared document field, so none of
 * them work before Generate has opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions; // Thêm namespace này cho Regex
using Autodesk.Revit.UI;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iFont = iTextSharp.text.Font;
using iImage = iTextSharp.text.Image;
using Localization;
using Antennas;

namespace App.Folders
{
    /// <summary>
    /// Holds the state of one report. The document and writer live in fields between calls, so the
    /// helpers can only run inside Generate.
    /// </summary>
    public class PdfReport
    {
        /// <summary>
        /// Set by Generate and null until then. Every helper that adds content assumes it is open.
        /// </summary>
        private Document document;
        /// <summary>
        /// Also set in Generate. Its DirectContent creates the TOC placeholders and the status
        /// marks, and its PageNumber feeds MarkSection.
        /// </summary>
        private PdfWriter writer;
        /// <summary>
        /// All five fonts are assigned in InitializeFonts. On any load failure they become one
        /// shared 10-point Helvetica instance.
        /// </summary>
        private iFont titleFont;
        private iFont headingFont;
        private iFont normalFont;
        private iFont boldFont;
        private iFont noteFont;
        private UIDocument uiDocument;
        /// <summary>
        /// Per-instance folder, created in the constructor and deleted recursively in the finally
        /// block of Generate.
        /// </summary>
        private string tempFolder;
        private string projectName;
        private string reportDate;

        /// <summary>
        /// RGB components from 0 to 255. primaryColor fills the cover banner, section bars and
        /// table header cells; successColor and errorColor choose the cover status colour and the
        /// status squares.
        /// </summary>
        private BaseColor primaryColor = new BaseColor(41, 128, 185);
        private BaseColor successColor = new BaseColor(39, 174, 96);
        private BaseColor errorColor = new BaseColor(231, 76, 60);
        private BaseColor darkColor = new BaseColor(52, 73, 94);

        /// <summary>
        /// Maps a section key to the page number on which that section began; MarkSection writes
        /// it.
        /// </summary>
        private Dictionary<string, int> sectionPages = new Dictionary<string, int>();
        /// <summary>
        /// Maps a section key to the TOC placeholder created for it. Neither dictionary is cleared,
        /// so entries persist if Generate runs again on the same instance.
        /// </summary>
        private Dictionary<string, PdfTemplate> pageTemplates = new Dictionary<string, PdfTemplate>();

        public PdfReport(UIDocument uiDoc)
        {
            uiDocument = uiDoc;
            // The folder name is JN() followed by the current tick count, so instances created at
            // different ticks get different folders.
            tempFolder = Path.Combine(Path.GetTempPath(), Strings.JN() + DateTime.Now.Ticks.ToString());
            Directory.CreateDirectory(tempFolder);
            // Fonts must exist before Generate, because every helper builds its phrases from them.
            this.InitializeFonts();
        }

        private void InitializeFonts()
        {
            try
            {
                // Each face is looked up in the system Fonts folder first. The second argument is
                // the font name used when that lookup fails.
                BaseFont bodyBaseFont = LoadBaseFont(Strings.Jj(), Strings.JK());
                BaseFont headingBaseFont = LoadBaseFont(Strings.Jk(), Strings.JL());
                BaseFont noteBaseFont = LoadBaseFont(Strings.Jn(), Strings.JO());

                // Sizes are in points: 24 for the cover banner, 16 for section titles, 10 for body
                // and bold text, and 9 italic for notes.
                titleFont = new iFont(headingBaseFont, 24, iFont.NORMAL, BaseColor.White);
                headingFont = new iFont(headingBaseFont, 16, iFont.NORMAL, primaryColor);
                normalFont = new iFont(bodyBaseFont, 10, iFont.NORMAL, BaseColor.Black);
                // boldFont is the heading face at NORMAL style, not iText's BOLD style.
                // Sub-titles, value cells and header cells reuse its BaseFont.
                boldFont = new iFont(headingBaseFont, 10, iFont.NORMAL, BaseColor.Black);
                noteFont = new iFont(noteBaseFont, 9, iFont.ITALIC, darkColor);
            }
            catch
            {
                // Fallback với Helvetica nếu không load được font
                titleFont = headingFont = normalFont = boldFont = noteFont = new iFont(iFont.HELVETICA, 10);
            }
        }

        // Hàm helper để tạo BaseFont nhất quán
        internal static BaseFont LoadBaseFont(string fontName, string fallbackEmbedded)
        {
            try
            {
                // Looks for the file in the special Fonts folder. Any exception during the lookup
                // or the load falls through to the fallback.
                string fontPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontName);
                if (File.Exists(fontPath))
                {
                    // The installed font file is embedded in the PDF with the Jl() encoding.
                    return BaseFont.CreateFont(fontPath, Strings.Jl(), BaseFont.EMBEDDED);
                }
            }
            catch { }

            // The fallback is not embedded. This call sits outside the try, so a failure here
            // reaches InitializeFonts, which then switches every font to Helvetica.
            return BaseFont.CreateFont(fallbackEmbedded, Strings.Jl(), BaseFont.NOT_EMBEDDED);
        }

        public void Generate(List<ReviewItem> rooms, string projectName, string projectInfo, string author, string reviewer, string standard, string outputPath, string projectNumber = "")
        {
            // Kept in fields because the cover page reuses reportDate.
            this.projectName = projectName;
            reportDate = DateTime.Now.ToString(Strings.Jo());

            try
            {
                // A4 is 595 points wide, so 40-point left and right margins leave a usable width
                // of 515, the width every image is scaled to. The top and bottom margins are 75
                // and 60.
                document = new Document(PageSize.A4, 40, 40, 75, 60);
                // FileMode.Create truncates any existing file at outputPath.
                writer = PdfWriter.GetInstance(document, new FileStream(outputPath, FileMode.Create));
                // The page event is attached before Open so that its handlers run from the first
                // page on.
                writer.PageEvent = new ReportPageDecorator(projectName, reportDate, projectNumber);

                document.Open();

                // Trang bìa
                this.AddCoverPage(projectName, projectInfo, projectNumber, author, reviewer, standard, rooms);
                // Each section begins on a new page. The page order set here is what MarkSection
                // records and what the TOC shows.
                document.NewPage();

                // Mục lục
                this.AddTableOfContents(rooms);
                document.NewPage();

                // Tổng hợp
                this.AddSummary(rooms);
                document.NewPage();

                // Phòng chi tiết
                foreach (ReviewItem room in rooms)
                {
                    // AddRoomDetails inserts further page breaks of its own, so one room spans
                    // several pages.
                    this.AddRoomDetails(room);
                    document.NewPage();
                }

                // Năng lượng
                AddEnergySection(rooms);
                document.NewPage();

                // Cảnh báo
                AddWarnings(rooms);

                // Cập nhật số trang cho mục lục
                this.FillPageNumbers();

                // FillPageNumbers has to run before Close. The placeholders are already placed in
                // the TOC table, and their text is drawn only once every section page is known.
                document.Close();
            }
            catch (Exception ex)
            {
                // Closes a half-written document before rethrowing. The new exception puts JP() in
                // front of the original message and keeps the original as InnerException.
                if (document != null && document.IsOpen()) document.Close();
                throw new Exception(Strings.JP() + ex.Message, ex);
            }
            finally
            {
                // Runs on success and on failure alike.
                this.CleanupTempFolder();
            }
        }

        private void AddCoverPage(string projectName, string projectInfo, string projectNumber, string author, string reviewer, string standard, List<ReviewItem> rooms)
        {
            // One-column, full-width table used only as the coloured title banner.
            PdfPTable table = new PdfPTable(1) { WidthPercentage = 100 };

            // Header
            PdfPCell headerCell = new PdfPCell(new Phrase(Strings.Jp(), titleFont))
            {
                BackgroundColor = primaryColor,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Padding = 20,
                Border = 0
            };
            table.AddCell(headerCell);
            document.Add(table);

            document.Add(new Paragraph(Strings.Gv()));

            // Hiển thị trạng thái
            bool allPassed = rooms.All(r => r.IsCompliant());
            // All returns true for an empty list, so a report with no rooms shows the passed text
            // in successColor at 18 points.
            iFont statusFont = new iFont(boldFont.BaseFont, 18, iFont.NORMAL, allPassed ? successColor : errorColor);
            document.Add(new Paragraph(allPassed ? Strings.Jq() : Strings.JQ(), statusFont) { Alignment = Element.ALIGN_CENTER });
            document.Add(new Paragraph(Strings.JR() ?? ""));

            PdfPTable infoTable = new PdfPTable(2) { WidthPercentage = 100 };
            // Relative widths of 1:2 give labels one third of the width and values two thirds.
            infoTable.SetWidths(new float[] { 1, 2 });

            this.AddInfoRow(infoTable, Strings.Bu(), projectName);
            this.AddInfoRow(infoTable, Strings.BO(), projectInfo);
            // The project number row appears only when the value holds non-whitespace text.
            if (!string.IsNullOrWhiteSpace(projectNumber))
                this.AddInfoRow(infoTable, Strings.Bw(), projectNumber);
            this.AddInfoRow(infoTable, Strings.Bx(), author);
            this.AddInfoRow(infoTable, Strings.Jr(), reportDate);
            this.AddInfoRow(infoTable, Strings.By(), standard);
            this.AddInfoRow(infoTable, Strings.BY(), reviewer);

            // Fixed row whose label and value both come from Strings.
            this.AddInfoRow(infoTable, Strings.JS(), Strings.Js());

            document.Add(infoTable);
        }

        private void AddInfoRow(PdfPTable table, string label, string value)
        {
            table.AddCell(new PdfPCell(new Phrase(label, boldFont))
            {
                Border = 0,
                Padding = 5
            });
            // A null value is shown as the dw() text.
            table.AddCell(new PdfPCell(new Phrase(value ?? Strings.dw(), normalFont))
            {
                Border = 0,
                Padding = 5
            });
        }

        private void AddTableOfContents(List<ReviewItem> rooms)
        {
            // Lists every section with an empty page-number cell; FillPageNumbers fills the
            // numbers in later.
            this.AddSectionTitle(Strings.JT());
            document.Add(new Paragraph(Strings.Jt(), normalFont));

            PdfPTable table = new PdfPTable(2) { WidthPercentage = 100 };
            // Widths of 4:1 give the title column 80 % of the table.
            table.SetWidths(new float[] { 4, 1 });

            table.AddCell(CreateHeaderCell(Strings.JU()));
            table.AddCell(CreateHeaderCell(Strings.Ju()));

            // The Jv key is marked in AddSummary. JX and JY below are marked in AddEnergySection
            // and AddWarnings.
            this.AddTocEntry(table, Strings.JV(), Strings.Jv());

            foreach (ReviewItem room in rooms)
            {
                // The section key uses the room number when one is present and the name otherwise,
                // matching the key that AddRoomDetails marks. The visible title always uses the
                // name. Two rooms with the same key share one dictionary entry: the later
                // placeholder replaces the earlier one, which then stays blank, and the stored
                // page is that of the later room.
                string displayName = !string.IsNullOrEmpty(room.RoomNumber()) ? room.RoomNumber() : room.RoomName();
                this.AddTocEntry(table, Strings.CG() + room.RoomName(), Strings.JW() + displayName);
            }

            this.AddTocEntry(table, Strings.Jw(), Strings.JX());
            this.AddTocEntry(table, Strings.Jx(), Strings.JY());

            document.Add(table);
        }

        private void AddTocEntry(PdfPTable table, string title, string sectionKey)
        {
            table.AddCell(this.CreateCell(title, false));

            // A 50 by 15 point template wrapped as an image, so the cell can be laid out now and
            // its text supplied after the sections exist.
            PdfTemplate template = writer.DirectContent.CreateTemplate(50, 15);
            // Keyed by section key, so a repeated key replaces the earlier template in the
            // dictionary.
            pageTemplates[sectionKey] = template;

            PdfPCell cell = new PdfPCell(iImage.GetInstance(template));
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_MIDDLE;
            cell.Padding = 5;
            table.AddCell(cell);
        }

        private void MarkSection(string sectionKey)
        {
            if (writer != null)
            {
                // Records the page being written when the section starts. In Generate this follows
                // a NewPage, so for a fresh section it is the section's first page.
                sectionPages[sectionKey] = writer.PageNumber;
            }
        }

        private void FillPageNumbers()
        {
            // Nothing can be drawn before Generate has created the writer.
            if (writer == null) return;

            foreach (var kvp in pageTemplates)
            {
                string key = kvp.Key;
                PdfTemplate template = kvp.Value;

                // A placeholder whose key was never marked stays empty.
                if (sectionPages.ContainsKey(key))
                {
                    int pageNumber = sectionPages[key];

                    template.BeginText();
                    // Numbers are drawn in normalFont's face at 10 points, in black.
                    template.SetFontAndSize(normalFont.BaseFont, 10);
                    template.SetColorFill(BaseColor.Black);
                    // Centred at x 25, which is half of the 50-point template width, and 5 points
                    // above its bottom edge.
                    template.ShowTextAligned(Element.ALIGN_CENTER, pageNumber.ToString(), 25, 5, 0);
                    template.EndText();
                }
            }
        }

        private void AddSummary(List<ReviewItem> rooms)
        {
            // Marks the section before writing anything, so the recorded page is the one where the
            // summary starts.
            this.MarkSection(Strings.Jv());
            this.AddSectionTitle(Strings.Jy());

            this.AddSubTitle(Strings.JZ());
            double totalArea = rooms.Sum(r => r.RoomArea());
            double totalPower = rooms.Sum(r => r.TotalPower());
            int passedCount = rooms.Count(r => r.IsCompliant());

            PdfPTable overview = new PdfPTable(2) { WidthPercentage = 100 };
            overview.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(overview, Strings.bo(), rooms.Count.ToString());
            // Shows the passed count and the total count joined by bp(), for example 3 and 5.
            this.AddValueRow(overview, Strings.Jz(), $"{passedCount}" + Strings.bp() + $"{rooms.Count}");
            this.AddValueRow(overview, Strings.bQ(), totalArea.ToString(Strings.aP()) + Strings.bq());
            this.AddValueRow(overview, Strings.jA(), totalPower.ToString(Strings.br()) + Strings.bS());
            // Power per area, guarded against zero area: 1200 over 100 gives 12, and an area of 0
            // gives 0.
            this.AddValueRow(overview, Strings.bs(), (totalArea > 0 ? totalPower / totalArea : 0).ToString(Strings.aP()) + Strings.bT());

            // Wall margins are de-duplicated and sorted. With no rooms, no row is added. With one value,
            // that value is shown instead of a range.
            var wallMargins = rooms.Select(r => r.WallMargin()).Distinct().OrderBy(v => v).ToList();
            if (wallMargins.Count == 1)
                this.AddValueRow(overview, Strings.ja(), wallMargins[0].ToString(Strings.aP()) + Strings.Fd());
            else if (wallMargins.Count > 1)
                this.AddValueRow(overview, Strings.ja(), wallMargins.Min().ToString(Strings.aP()) + Strings.jB() + wallMargins.Max().ToString(Strings.aP()) + Strings.Fd());

            document.Add(overview);
            document.Add(new Paragraph(Strings.Gv()));

            this.AddSubTitle(Strings.jb());
            PdfPTable roomTable = new PdfPTable(6) { WidthPercentage = 100 };
            // Six columns in the ratio 3:2:2:1.5:3:1, holding name, illuminance, uniformity, index
            // text, requirement and status.
            roomTable.SetWidths(new float[] { 3, 2, 2, 1.5f, 3, 1 });

            roomTable.AddCell(CreateHeaderCell(Strings.dM()));
            roomTable.AddCell(CreateHeaderCell(Strings.jC()));
            roomTable.AddCell(CreateHeaderCell(Strings.by()));
            roomTable.AddCell(CreateHeaderCell(Strings.cc()));
            roomTable.AddCell(CreateHeaderCell(Strings.jc()));
            roomTable.AddCell(CreateHeaderCell(Strings.jD()));

            foreach (ReviewItem room in rooms)
            {
                roomTable.AddCell(this.CreateCell(room.RoomName(), false));
                roomTable.AddCell(this.CreateCell(room.Illuminance().ToString(Strings.br()) + Strings.bY(), false));
                roomTable.AddCell(this.CreateCell(room.Uniformity().ToString(Strings.aP()), false));
                roomTable.AddCell(this.CreateCell(FormatIndexValue(room), false));
                // When MaxGlare() is positive, the required value is followed by the jd text and MaxGlare();
                // otherwise it carries the bY suffix.
                roomTable.AddCell(this.CreateCell(room.MaxGlare() > 0 ? room.RequiredIlluminance().ToString(Strings.br()) + Strings.jd() + $"{room.MaxGlare()}" : room.RequiredIlluminance().ToString(Strings.br()) + Strings.bY(), false));
                // The status is a coloured square from CreateStatusMark, centred in its cell.
                PdfPCell statusCell = new PdfPCell(this.CreateStatusMark(room.IsCompliant()))
                {
                    HorizontalAlignment = Element.ALIGN_CENTER,
                    VerticalAlignment = Element.ALIGN_MIDDLE,
                    Padding = 5
                };
                roomTable.AddCell(statusCell);
            }

            document.Add(roomTable);

            // Only non-compliant rooms get a line. IsCompliant decides compliance, not the checks
            // below.
            var failedRooms = rooms.Where(r => !r.IsCompliant()).ToList();
            if (failedRooms.Any())
            {
                document.Add(new Paragraph(Strings.Gv()));
                this.AddSubTitle(Strings.jE());

                foreach (var room in failedRooms)
                {
                    var issues = new List<string>();
                    // Each check adds text only when it fails. A room that fails IsCompliant while
                    // both of these checks pass still gets a line, with nothing after the bu()
                    // text.
                    if (room.Illuminance() < room.RequiredIlluminance())
                        issues.Add(Strings.je() + room.Illuminance().ToString(Strings.br()) + Strings.jF() + room.RequiredIlluminance().ToString(Strings.br()) + Strings.jf());
                    if (!room.GlareCompliant())
                        issues.Add(Strings.jG() + room.GlareRating()?.ToString(Strings.Cb()) + Strings.jg() + $"{room.MaxGlare()}" + Strings.BG());
                    document.Add(new Paragraph(Strings.jH() + $"{room.RoomName()}" + Strings.bu() + string.Join(Strings.jh(), issues), normalFont));
                }
            }
        }

        /// <summary>
        /// Chooses the index cell text. It returns CF() when glare is not included and jI() when
        /// there is no rating. A rating of 10 or more is printed with Cb(), so 19 is printed, while
        /// a rating below 10, such as 7, gives CC().
        /// </summary>
        private static string FormatIndexValue(ReviewItem room)
        {
            if (!room.IncludeGlare())
            {
                return Strings.CF();
            }

            if (!room.GlareRating().HasValue)
            {
                return Strings.jI();
            }

            if (room.GlareRating().Value >= 10)
            {
                return room.GlareRating().Value.ToString(Strings.Cb());
            }

            return Strings.CC();
        }

        private void AddRoomDetails(ReviewItem room)
        {
            // The same number-or-name key that AddTableOfContents used for this room's
            // placeholder.
            string name = !string.IsNullOrEmpty(room.RoomNumber()) ? room.RoomNumber() : room.RoomName();
            this.MarkSection(Strings.JW() + name);

            // A null criteria list is treated as empty, and criteria are shown in ascending Height()
            // order. The spacing row further down lists them in descending order.
            var criteria = (room.Criteria() ?? new List<Criterion>()).OrderBy(x => x.Height()).ToList();
            this.AddSectionTitle(Strings.ji() + room.RoomName());

            // Each finding gets its own data table, followed by a blank paragraph.
            foreach (var finding in room.Luminaires())
            {
                this.AddFinding(finding);
                document.Add(new Paragraph(Strings.Gv()));
            }

            foreach (var criterion in criteria)
            {
                // Heights below 0.01 show the jJ() text, while 0.85 is printed with aP() and the
                // Fd() suffix.
                string heightDisplay = criterion.Height() >= 0.01 ? criterion.Height().ToString(Strings.aP()) + Strings.Fd() : Strings.jJ();
                // Every criterion gets two pages: the diagram first, then the heatmap.
                document.NewPage();
                this.AddSectionTitle(Strings.jj());
                document.Add(new Paragraph(room.RoomName() + Strings.jK() + heightDisplay + Strings.jk() + room.GridSpacing().ToString(Strings.aP()) + Strings.jL(), normalFont));

                // A missing path or file gives the jM() note, and a file that iText cannot load
                // gives the jl() note, so one bad image does not stop the report.
                if (!string.IsNullOrEmpty(criterion.DiagramPath()) && File.Exists(criterion.DiagramPath()))
                {
                    try
                    {
                        var image = iImage.GetInstance(criterion.DiagramPath());
                        // ScaleToFit keeps the aspect ratio within 515 by 600 points; 515 is the
                        // A4 width minus both margins.
                        image.ScaleToFit(515, 600);
                        image.Alignment = Element.ALIGN_CENTER;
                        document.Add(image);
                    }
                    catch { document.Add(new Paragraph(Strings.jl(), noteFont)); }
                }
                else
                {
                    document.Add(new Paragraph(Strings.jM(), noteFont));
                }

                // Second page for this criterion. The heatmap may be up to 610 points tall, 10
                // more than the diagram.
                document.NewPage();
                this.AddSectionTitle(Strings.jm());
                document.Add(new Paragraph(room.RoomName() + Strings.jK() + heightDisplay + Strings.Gv(), normalFont));

                if (!string.IsNullOrEmpty(criterion.HeatmapPath()) && File.Exists(criterion.HeatmapPath()))
                {
                    try
                    {
                        var image = iImage.GetInstance(criterion.HeatmapPath());
                        image.ScaleToFit(515, 610);
                        image.Alignment = Element.ALIGN_CENTER;
                        document.Add(image);
                    }
                    catch { document.Add(new Paragraph(Strings.jN(), noteFont)); }
                }
                else
                {
                    document.Add(new Paragraph(Strings.jn(), noteFont));
                }
            }

            // Images, room data with checks, and power each follow on their own page after the
            // criteria pages.
            document.NewPage();
            this.AddSectionTitle(Strings.jO());
            document.Add(new Paragraph(Strings.jo() + room.RoomName() + Strings.JR(), normalFont));
            AddRoomImages(room);

            document.NewPage();
            this.AddSectionTitle(Strings.jP() + room.RoomName());

            this.AddSubTitle(Strings.jp());
            PdfPTable roomDataTable = new PdfPTable(2) { WidthPercentage = 100 };
            roomDataTable.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(roomDataTable, Strings.bX(), room.RoomArea().ToString(Strings.aP()) + Strings.bq());
            this.AddValueRow(roomDataTable, Strings.jQ(), room.RoomHeight().ToString(Strings.aP()) + Strings.Fd());
            // Rows for zero or negative values are left out, here and for EffectiveFactor below.
            if (room.WallMargin() > 0)
                this.AddValueRow(roomDataTable, Strings.jq(), room.WallMargin().ToString(Strings.aP()) + Strings.Fd());

            // A null ActivityName() is replaced by p() before the jR pattern is stripped.
            string activityLabel = Regex.Replace(room.ActivityName() ?? Strings.p(), Strings.jR(), Strings.p());
            if (room.EffectiveFactor() > 0)
                this.AddValueRow(roomDataTable, Strings.cq(), room.EffectiveFactor().ToString(Strings.aP()));

            // Heights below 0.01 are listed as the Oq text instead of a number.
            var distinctHeights = (room.Criteria() ?? new List<Criterion>()).Select(x => x.Height()).Distinct().OrderByDescending(x => x).ToList();
            // Heights are listed from highest to lowest, with duplicates removed and joined with
            // gS().
            if (distinctHeights.Count > 0)
                this.AddValueRow(roomDataTable, Strings.cS(), string.Join(Strings.gS(), distinctHeights.Select(x => x >= 0.01 ? x.ToString(Strings.aP()) + Strings.Fd() : Strings.Oq())));

            // Combines the cleaned activity label with the required illuminance.
            this.AddValueRow(roomDataTable, Strings.jr(), $"{activityLabel}" + Strings.dv() + room.RequiredIlluminance().ToString(Strings.br()) + Strings.bY());
            roomDataTable.SpacingAfter = 8;
            document.Add(roomDataTable);

            this.AddSubTitle(Strings.jS());
            PdfPTable requirementsTable = new PdfPTable(2) { WidthPercentage = 100 };
            requirementsTable.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(requirementsTable, Strings.bz(), room.RequiredIlluminance().ToString(Strings.br()) + Strings.bY());
            this.AddValueRow(requirementsTable, Strings.CA(), room.RequiredUniformity().ToString(Strings.aP()));
            // The maximum glare row appears only when the limit is positive.
            if (room.MaxGlare() > 0)
                this.AddValueRow(requirementsTable, Strings.js(), $"{room.MaxGlare()}");
            requirementsTable.SpacingAfter = 8;
            document.Add(requirementsTable);

            // With criteria there is one check table per height. Without criteria there is a
            // single table built from the room's own values.
            if (criteria.Count > 0)
            {
                // Decides whether zero-height rows go ungraded: this becomes true as soon as one
                // criterion reaches 0.01.
                bool hasNonZeroHeight = criteria.Any(x => x.Height() >= 0.01);
                foreach (Criterion criterion in criteria)
                {
                    // Heights below 0.01 count as zero, the same threshold used for heightDisplay.
                    bool isZeroHeight = hasNonZeroHeight && criterion.Height() < 0.01;
                    // A zero-height criterion gets no status (null, shown as the grey CF text), but
                    // only when another criterion has a non-zero height. If every criterion is
                    // zero-height, all rows are graded normally.
                    bool? Status(bool passed) => isZeroHeight ? (bool?)null : passed;

                    string heightDisplay = criterion.Height() >= 0.01 ? criterion.Height().ToString(Strings.aP()) + Strings.Fd() : Strings.jJ();
                    document.Add(new Paragraph(Strings.jT() + heightDisplay, boldFont));

                    // The 0.001 threshold hides very small margins here, while the room data row
                    // above shows any margin above 0.
                    if (room.WallMargin() > 0.001)
                    {
                        document.Add(new Paragraph(Strings.jt() + room.WallMargin().ToString(Strings.aP()) + Strings.Fd(), normalFont) { SpacingAfter = 2 });
                    }
                    if (isZeroHeight)
                    {
                        // Grey 8-point italic note shown above an ungraded zero-height table.
                        document.Add(new Paragraph(Strings.jU(), new iFont(normalFont.BaseFont, 8, iFont.ITALIC, BaseColor.Gray)) { SpacingAfter = 2 });
                    }

                    document.Add(new Paragraph(Strings.CH() ?? "", normalFont) { SpacingAfter = 6 });

                    PdfPTable checkTable = new PdfPTable(3) { WidthPercentage = 100 };
                    checkTable.SetWidths(new float[] { 3, 2, 1 });
                    checkTable.AddCell(CreateHeaderCell(Strings.ju()));
                    checkTable.AddCell(CreateHeaderCell(Strings.jV()));
                    checkTable.AddCell(CreateHeaderCell(Strings.jD()));

                    // The average passes at or above the room requirement, so 320 against 300
                    // passes and 280 fails.
                    this.AddCheckRow(checkTable, Strings.bx(), criterion.Illuminance().ToString(Strings.br()) + Strings.bY(), Status(criterion.Illuminance() >= room.RequiredIlluminance()));
                    // The minimum and maximum rows pass whenever they are graded, so they only
                    // ever show the passed mark or CF().
                    this.AddCheckRow(checkTable, Strings.jv(), criterion.MinimumIlluminance().ToString(Strings.br()) + Strings.bY(), Status(true));
                    this.AddCheckRow(checkTable, Strings.jW(), criterion.MaximumIlluminance().ToString(Strings.br()) + Strings.bY(), Status(true));
                    this.AddCheckRow(checkTable, Strings.jw(), criterion.Uniformity().ToString(Strings.aP()), Status(criterion.Uniformity() >= room.RequiredUniformity()));
                    // The 0.6 limit is fixed here, while uniformity is checked against room.RequiredUniformity() in
                    // the row above.
                    this.AddCheckRow(checkTable, Strings.jX(), criterion.UniformityRatio().ToString(Strings.aP()), Status(criterion.UniformityRatio() >= 0.6));

                    // 14 points of space separate consecutive height tables.
                    checkTable.SpacingAfter = 14;
                    document.Add(checkTable);
                }
            }
            else
            {
                // Room-level fallback with the same five rows, all always graded. The uniformity
                // ratio is again tested against 0.6, so 0.55 fails.
                PdfPTable checkTable = new PdfPTable(3) { WidthPercentage = 100 };
                checkTable.SetWidths(new float[] { 3, 2, 1 });
                checkTable.AddCell(CreateHeaderCell(Strings.ju()));
                checkTable.AddCell(CreateHeaderCell(Strings.jV()));
                checkTable.AddCell(CreateHeaderCell(Strings.jD()));

                this.AddCheckRow(checkTable, Strings.bx(), room.Illuminance().ToString(Strings.br()) + Strings.bY(), room.Illuminance() >= room.RequiredIlluminance());
                this.AddCheckRow(checkTable, Strings.jv(), room.MinimumIlluminance().ToString(Strings.br()) + Strings.bY(), true);
                this.AddCheckRow(checkTable, Strings.jW(), room.MaximumIlluminance().ToString(Strings.br()) + Strings.bY(), true);
                this.AddCheckRow(checkTable, Strings.jw(), room.Uniformity().ToString(Strings.aP()), room.Uniformity() >= room.RequiredUniformity());
                this.AddCheckRow(checkTable, Strings.jX(), room.UniformityRatio().ToString(Strings.aP()), room.UniformityRatio() >= 0.6);
                document.Add(checkTable);
                document.Add(new Paragraph(Strings.Gv()));
            }

            // The glare table appears only when the room includes glare.
            if (room.IncludeGlare())
            {
                document.Add(new Paragraph(Strings.jx(), boldFont));
                document.Add(new Paragraph(Strings.jY(), new iFont(normalFont.BaseFont, 8, iFont.ITALIC, BaseColor.Gray)) { SpacingAfter = 6 });

                PdfPTable checkTable = new PdfPTable(3) { WidthPercentage = 100 };
                checkTable.SetWidths(new float[] { 3, 2, 1 });
                checkTable.AddCell(CreateHeaderCell(Strings.ju()));
                checkTable.AddCell(CreateHeaderCell(Strings.jy()));
                checkTable.AddCell(CreateHeaderCell(Strings.jD()));

                // With no value, the GlareNote() text (or CD when it is null) is shown. The status is
                // graded only when there is a value and MaxGlare() is positive; otherwise it is neutral.
                string indexText = room.GlareRating().HasValue ? FormatIndexValue(room) : Strings.Cc() + (room.GlareNote() ?? Strings.CD()) + Strings.BG();

                this.AddCheckRow(checkTable, Strings.cc(), indexText, room.GlareRating().HasValue && room.MaxGlare() > 0 ? (bool?)room.GlareCompliant() : null);
                checkTable.SpacingAfter = 14;
                document.Add(checkTable);
            }

            document.NewPage();
            this.AddSectionTitle(Strings.jZ());
            document.Add(new Paragraph(room.RoomName() + Strings.JR(), normalFont));

            PdfPTable powerTable = new PdfPTable(2) { WidthPercentage = 100 };
            powerTable.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(powerTable, Strings.jz(), room.TotalPower().ToString(Strings.br()) + Strings.bS());
            this.AddValueRow(powerTable, Strings.CB(), room.PowerDensity().ToString(Strings.aP()) + Strings.bT());
            powerTable.SpacingAfter = 10;
            document.Add(powerTable);

            // Uses the same result source as the energy section, so the per-room figures here
            // match the totals built there.
            var result = GetLightingResult(room);
            this.AddSubTitle(Strings.KA());
            PdfPTable resTable = new PdfPTable(2) { WidthPercentage = 100 };
            resTable.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(resTable, Strings.Ka(), result.ProfileName);
            this.AddValueRow(resTable, Strings.KB(), result.Description);
            // Daytime and night hours share one row, joined by KC() and ending with Kc().
            this.AddValueRow(resTable, Strings.Kb(), result.DaytimeHours.ToString(Strings.br()) + Strings.KC() + result.NightHours.ToString(Strings.br()) + Strings.Kc());
            this.AddValueRow(resTable, Strings.KD(), result.DimmingFactor.ToString(Strings.aP()));
            this.AddValueRow(resTable, Strings.Kd(), result.EmergencyFactor.ToString(Strings.aP()));
            this.AddValueRow(resTable, Strings.KE(), result.MaintenanceFactor.ToString(Strings.aP()));
            this.AddValueRow(resTable, Strings.Ke(), result.EnergyConsumption.ToString(Strings.br()) + Strings.KF());
            this.AddValueRow(resTable, Strings.Kf(), result.EnergyDensity.ToString(Strings.Cb()) + Strings.KG());
            document.Add(resTable);
            // Grey 8-point note with 4 points of space above it, closing the room block.
            document.Add(new Paragraph(Strings.Kg(), new iFont(normalFont.BaseFont, 8, iFont.ITALIC, BaseColor.Gray)) { SpacingBefore = 4 });
        }

        /// <summary>
        /// Shared by AddRoomDetails and AddEnergySection. A room without a stored result is
        /// recalculated on every call.
        /// </summary>
        private static LightingResult GetLightingResult(ReviewItem room)
        {
            // A result stored on the room takes priority. Otherwise one is computed from the
            // room's TotalPower() and RoomArea().
            if (room.Energy() != null)
            {
                return room.Energy();
            }

            // A new LightingCalculator is passed on each call.
            return EnergyCalculator.Calculate(room.TotalPower(), room.RoomArea(), new LightingCalculator());
        }

        /// <summary>
        /// Writes the plan view and then, on a new page, the isometric view, each with its own
        /// fallback note.
        /// </summary>
        private void AddRoomImages(ReviewItem room)
        {
            try
            {
                AddSubTitle(Strings.KH());
                document.Add(new Paragraph(Strings.Kh() + room.RoomName() + Strings.JR(), normalFont));

                if (!string.IsNullOrEmpty(room.PlanImagePath()) && File.Exists(room.PlanImagePath()))
                {
                    try
                    {
                        var image = iImage.GetInstance(room.PlanImagePath());
                        // The plan is fitted within 515 by 500 points, and the isometric view
                        // within 515 by 550.
                        image.ScaleToFit(515, 500);
                        image.Alignment = Element.ALIGN_CENTER;
                        document.Add(image);
                    }
                    catch { document.Add(new Paragraph(Strings.KI(), noteFont)); }
                }
                else
                {
                    document.Add(new Paragraph(Strings.Ki(), noteFont));
                }
                document.NewPage();

                AddSubTitle(Strings.dN());
                document.Add(new Paragraph(Strings.Kh() + room.RoomName() + Strings.JR(), normalFont));

                if (!string.IsNullOrEmpty(room.IsometricImagePath()) && File.Exists(room.IsometricImagePath()))
                {
                    try
                    {
                        var image = iImage.GetInstance(room.IsometricImagePath());
                        image.ScaleToFit(515, 550);
                        image.Alignment = Element.ALIGN_CENTER;
                        document.Add(image);
                    }
                    catch { document.Add(new Paragraph(Strings.KJ(), noteFont)); }
                }
                else
                {
                    document.Add(new Paragraph(Strings.Kj(), noteFont));
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner image try blocks end the method early and are written
                // into the document as KK() plus the message, instead of failing Generate.
                document.Add(new Paragraph(Strings.KK() + ex.Message, noteFont));
            }
        }

        private void AddFinding(Finding finding)
        {
            // 12-point dark title built from the bold face. A null name or manufacturer
            // contributes nothing to this concatenation, while the table rows below show dw() for
            // nulls.
            iFont titleRowFont = new iFont(boldFont.BaseFont, 12, iFont.NORMAL, darkColor);
            document.Add(new Paragraph(finding.Name() + Strings.dv() + finding.Manufacturer() + Strings.JR(), titleRowFont));

            PdfPTable table = new PdfPTable(2) { WidthPercentage = 100 };
            table.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(table, Strings.aY(), finding.Name() ?? Strings.dw());
            this.AddValueRow(table, Strings.Ih(), finding.Manufacturer() ?? Strings.dw());
            this.AddValueRow(table, Strings.aZ(), finding.Reference() ?? Strings.dw());
            this.AddValueRow(table, Strings.Kk(), $"{finding.Count()}");
            this.AddValueRow(table, Strings.KL(), finding.LuminousFlux().ToString(Strings.br()) + Strings.GE());
            this.AddValueRow(table, Strings.Kl(), finding.TotalFlux().ToString(Strings.br()) + Strings.GE());
            this.AddValueRow(table, Strings.KM(), finding.Power().ToString(Strings.br()) + Strings.bS());
            this.AddValueRow(table, Strings.Ca(), finding.TotalPower().ToString(Strings.br()) + Strings.bS());
            // Efficacy is flux divided by power, shown only when both are positive: 3000 over 25
            // gives 120.
            if (finding.LuminousFlux() > 0 && finding.Power() > 0)
                this.AddValueRow(table, Strings.Km(), (finding.LuminousFlux() / finding.Power()).ToString(Strings.br()) + Strings.Gf());
            this.AddValueRow(table, Strings.KN(), finding.ColorTemperature().ToString(Strings.br()) + Strings.Kn());
            document.Add(table);
        }

        private void AddEnergySection(List<ReviewItem> rooms)
        {
            this.MarkSection(Strings.JX());
            this.AddSectionTitle(Strings.Kq());

            double totalPower = rooms.Sum(r => r.TotalPower());
            this.AddSubTitle(Strings.KR());
            // Consumption is summed through GetLightingResult, so stored and computed results are
            // combined room by room.
            double totalConsumption = rooms.Sum(r => GetLightingResult(r).EnergyConsumption);
            // The saving estimate is a fixed 15 % of total consumption, so 2000 gives 300.
            double savingEstimate = totalConsumption * 0.15;
            double totalArea = rooms.Sum(r => r.RoomArea());

            PdfPTable totalsTable = new PdfPTable(2) { WidthPercentage = 100 };
            totalsTable.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(totalsTable, Strings.jz(), totalPower.ToString(Strings.br()) + Strings.bS());
            this.AddValueRow(totalsTable, Strings.Kr(), totalConsumption.ToString(Strings.br()) + Strings.KF());
            // The per-area figure appears only when the total area is positive.
            if (totalArea > 0)
                this.AddValueRow(totalsTable, Strings.Kf(), (totalConsumption / totalArea).ToString(Strings.Cb()) + Strings.KG());
            this.AddValueRow(totalsTable, Strings.KS(), savingEstimate.ToString(Strings.aP()) + Strings.Ks());
            document.Add(totalsTable);
            document.Add(new Paragraph(Strings.Gv()));

            this.AddSubTitle(Strings.KT());
            // Scaled figures are five times the totals, and each row shows the difference from the
            // current value, which is four times it: a total power of 800 gives 4000 − 800 = 3200.
            double scaledPower = totalPower * 5;
            double scaledConsumption = totalConsumption * 5;
            double scaledSaving = scaledConsumption * 0.15;

            PdfPTable scaledTable = new PdfPTable(2) { WidthPercentage = 100 };
            scaledTable.SetWidths(new float[] { 3, 2 });

            this.AddValueRow(scaledTable, Strings.Kt(), (scaledPower - totalPower).ToString(Strings.br()) + Strings.KU());
            this.AddValueRow(scaledTable, Strings.Ku(), (scaledConsumption - totalConsumption).ToString(Strings.br()) + Strings.KF());
            // The saving row follows the same rule: a consumption of 2000 gives 1500 − 300 = 1200.
            this.AddValueRow(scaledTable, Strings.KV(), (scaledSaving - savingEstimate).ToString(Strings.aP()) + Strings.Ks());
            document.Add(scaledTable);
        }

        private void AddWarnings(List<ReviewItem> rooms)
        {
            this.MarkSection(Strings.JY());
            this.AddSectionTitle(Strings.Kv());

            // The two lists never overlap, because the second one takes only compliant rooms whose
            // uniformity is still below the requirement.
            List<ReviewItem> failedRooms = rooms.Where(r => !r.IsCompliant()).ToList();
            List<ReviewItem> lowUniformityRooms = rooms.Where(r => r.IsCompliant() && r.Uniformity() < r.RequiredUniformity()).ToList();

            // With nothing to report, KW() is written and the section ends.
            if (failedRooms.Count == 0 && lowUniformityRooms.Count == 0)
            {
                document.Add(new Paragraph(Strings.KW(), normalFont));
                return;
            }

            if (failedRooms.Count > 0)
            {
                this.AddSubTitle(Strings.Kw());
                document.Add(new Paragraph(Strings.KX(), normalFont));

                // The counter advances only for rooms that produced text. A failed room with no
                // listed issue is skipped without leaving a gap in the numbering.
                int idx = 1;
                foreach (var room in failedRooms)
                {
                    var issues = new List<string>();
                    if (room.Illuminance() < room.RequiredIlluminance())
                    {
                        double deficit = room.RequiredIlluminance() - room.Illuminance();
                        // Example: required 300, achieved 240 gives a deficit of 60, which is 20
                        // %. This branch runs only when Illuminance() < RequiredIlluminance().
                        double deficitPct = (deficit / room.RequiredIlluminance()) * 100;
                        double averageFlux = room.Luminaires().Any() ? room.Luminaires().Average(f => f.LuminousFlux()) : 0;
                        // Extra fittings = ceiling(deficit × area ÷ average f.LuminousFlux() of the room's
                        // findings). For example, 60 × 50 ÷ 1500 = 2. With no findings or a zero
                        // average, the figure is 0 instead of dividing by zero.
                        int additionalNeeded = averageFlux > 0 ? (int)Math.Ceiling(deficit * room.RoomArea() / averageFlux) : 0;
                        issues.Add(Strings.je() + room.Illuminance().ToString(Strings.br()) + Strings.jF() + room.RequiredIlluminance().ToString(Strings.br()) + Strings.Kx() + deficitPct.ToString(Strings.br()) + Strings.KY() + $"{additionalNeeded}" + Strings.Ky());
                    }

                    if (room.Uniformity() < room.RequiredUniformity())
                    {
                        // The shortfall is in percentage points: a requirement of 0.60 and an
                        // achieved 0.45 give 15.
                        double deficit = (room.RequiredUniformity() - room.Uniformity()) * 100;
                        issues.Add(Strings.KZ() + room.Uniformity().ToString(Strings.aP()) + Strings.Kz() + room.RequiredUniformity().ToString(Strings.aP()) + Strings.kA() + deficit.ToString(Strings.br()) + Strings.ka());
                    }

                    // A null GlareRating() adds nothing to the text, as in the summary.
                    if (!room.GlareCompliant())
                        issues.Add(Strings.jG() + room.GlareRating()?.ToString(Strings.Cb()) + Strings.jg() + $"{room.MaxGlare()}" + Strings.kB());

                    if (issues.Any())
                    {
                        document.Add(new Paragraph(idx + Strings.kb() + $"{room.RoomName()}" + Strings.kC() + string.Join(Strings.kc(), issues) + Strings.JR(), normalFont));
                        idx++;
                    }
                }
            }

            if (lowUniformityRooms.Count > 0)
            {
                document.Add(new Paragraph(Strings.Gv(), normalFont));
                this.AddSubTitle(Strings.kD());
                document.Add(new Paragraph(Strings.kd(), normalFont));

                // Numbering restarts at 1 for this list.
                int idx = 1;
                foreach (var room in lowUniformityRooms)
                {
                    // One paragraph per room, combining illuminance, uniformity and the
                    // requirement with fixed text pieces.
                    document.Add(new Paragraph($"{idx}" + Strings.kb() + $"{room.RoomName()}" + Strings.kE() +
                        Strings.ke() + room.Illuminance().ToString(Strings.br()) + Strings.kF() +
                        Strings.kf() + room.Uniformity().ToString(Strings.aP()) + Strings.kG() + room.RequiredUniformity().ToString(Strings.aP()) + Strings.kg() +
                        Strings.kH(), normalFont));
                    idx++;
                }
            }
        }

        /// <summary>
        /// Deletes the temp folder and its contents. A missing folder is skipped, and any delete
        /// error is ignored.
        /// </summary>
        private void CleanupTempFolder()
        {
            try
            {
                if (Directory.Exists(tempFolder))
                {
                    Directory.Delete(tempFolder, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Title block: a blank line, the heading text, a full-width bar 3 points high in
        /// primaryColor 6 points below it, then another blank line.
        /// </summary>
        private void AddSectionTitle(string title)
        {
            document.Add(new Paragraph(Strings.Gv()));
            document.Add(new Paragraph(title, headingFont));

            PdfPTable table = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 6 };
            table.AddCell(new PdfPCell()
            {
                FixedHeight = 3,
                BackgroundColor = primaryColor,
                Border = 0
            });
            document.Add(table);
            document.Add(new Paragraph(Strings.Gv()));
        }

        private void AddSubTitle(string title)
        {
            // Creates a new 12-point font object on each call, from the bold face in darkColor.
            iFont subTitleFont = new iFont(boldFont.BaseFont, 12, iFont.NORMAL, darkColor);
            document.Add(new Paragraph(title + Strings.JR(), subTitleFont));
        }

        /// <summary>
        /// Two borderless cells: the label in normalFont on the left and the value in boldFont
        /// aligned right. Callers add these to two-column tables so the rows line up.
        /// </summary>
        private void AddValueRow(PdfPTable table, string label, string value)
        {
            table.AddCell(new PdfPCell(new Phrase(label, normalFont))
            {
                Border = 0,
                Padding = 3
            });
            table.AddCell(new PdfPCell(new Phrase(value, boldFont))
            {
                Border = 0,
                Padding = 3,
                HorizontalAlignment = Element.ALIGN_RIGHT
            });
        }

        private PdfPCell CreateHeaderCell(string text)
        {
            // White text on primaryColor, centred, with 8 points of padding.
            iFont headerFont = new iFont(boldFont.BaseFont, 10, iFont.NORMAL, BaseColor.White);
            return new PdfPCell(new Phrase(text, headerFont))
            {
                BackgroundColor = primaryColor,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Padding = 8
            };
        }

        /// <summary>
        /// Every call in this class passes false, so cells are left-aligned with 5 points of
        /// padding.
        /// </summary>
        private PdfPCell CreateCell(string text, bool centered)
        {
            PdfPCell cell = new PdfPCell(new Phrase(text, normalFont)) { Padding = 5 };
            if (centered)
            {
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
            }
            return cell;
        }

        /// <summary>
        /// Adds three cells per call: the label with subscript handling, the value, and the status.
        /// true or false draws a coloured mark, and null draws grey 9-point CF() text.
        /// </summary>
        private void AddCheckRow(PdfPTable table, string label, string value, bool? passed)
        {
            table.AddCell(new PdfPCell(CreateSubscriptPhrase(label, normalFont)) { Padding = 5 });
            table.AddCell(this.CreateCell(value, false));

            PdfPCell statusCell;
            if (passed.HasValue)
            {
                statusCell = new PdfPCell(this.CreateStatusMark(passed.Value));
            }
            else
            {
                statusCell = new PdfPCell(new Phrase(Strings.CF(), new iFont(normalFont.BaseFont, 9, iFont.NORMAL, BaseColor.Gray)));
            }

            statusCell.HorizontalAlignment = Element.ALIGN_CENTER;
            statusCell.VerticalAlignment = Element.ALIGN_MIDDLE;
            statusCell.Padding = 5;
            table.AddCell(statusCell);
        }

        // Hàm static để tạo Phrase chứa chỉ số dưới từ chuỗi (ví dụ như "V₀")
        private static Phrase CreateSubscriptPhrase(string text, iFont defaultFont)
        {
            // The map is rebuilt on each call. Only the two listed characters are replaced, by the
            // FI() and kh() texts.
            var subscriptMap = new Dictionary<char, string>
            {
                { '₀', Strings.FI() },
                { 'ₕ', Strings.kh() },
            };

            // Subscripts use 70 % of the base size, so a 10-point label gets 7-point subscripts
            // with the same style and colour.
            iFont subscriptFont = new iFont(defaultFont.BaseFont, defaultFont.Size * 0.7f, defaultFont.Style, defaultFont.Color);
            Phrase phrase = new Phrase();
            StringBuilder currentOrdinaryText = new StringBuilder();

            foreach (char ch in text)
            {
                if (subscriptMap.TryGetValue(ch, out string subscriptString))
                {
                    // Nếu có văn bản thường đang tích lũy, thêm nó vào Phrase trước
                    if (currentOrdinaryText.Length > 0)
                    {
                        phrase.Add(new Chunk(currentOrdinaryText.ToString(), defaultFont));
                        currentOrdinaryText.Clear();
                    }
                    // Thêm ký tự chỉ số dưới với font đã thu nhỏ
                    phrase.Add(new Chunk(subscriptString, subscriptFont).SetTextRise(-2f));
                }
                else
                {
                    // Nếu không phải là chỉ số dưới, thêm ký tự hiện tại vào văn bản thường
                    currentOrdinaryText.Append(ch);
                }
            }
            // Flushes the text after the last subscript, or the whole label when it has no
            // subscript.
            if (currentOrdinaryText.Length > 0)
            {
                phrase.Add(new Chunk(currentOrdinaryText.ToString(), defaultFont));
            }
            return phrase;
        }

        /// <summary>
        /// Creates a new 9 by 9 point filled square on each call, in successColor or errorColor. It
        /// needs the writer, so it works only during Generate.
        /// </summary>
        private iImage CreateStatusMark(bool passed)
        {
            PdfTemplate mark = writer.DirectContent.CreateTemplate(9, 9);
            mark.SetColorFill(passed ? successColor : errorColor);
            mark.Rectangle(0, 0, 9, 9);
            mark.Fill();
            return iImage.GetInstance(mark);
        }
    }
}
