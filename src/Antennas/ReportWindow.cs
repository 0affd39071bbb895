/*
 * Shows lighting analysis results in a WPF window built entirely in code. It lets the user export
 * a report, pick a colour mapping mode and toggle one setting flag. The constructor stores the
 * UIDocument and the ReviewItem list, then builds the title row, scroll area and button bar. It
 * then fills the scroll area with one summary block followed by one card per result. The combo box
 * and check box write straight into the AnalysisSettings object held in Store, while the export
 * button hands the same result list to PdfReport. The only result the window gives its caller is
 * IsConfirmed, which the IES export button sets just before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Folders;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace Antennas
{
    /// <summary>
    /// This window only displays results and collects choices. The results list and UIDocument are
    /// kept for the PDF export, and no model changes happen here.
    /// </summary>
    public class ReportWindow : Window
    {
        /// <summary>
        /// Sets the order of the cards and is passed unchanged to PdfReport.Generate; the summary
        /// also reads it for counts and averages.
        /// </summary>
        private List<ReviewItem> results;
        /// <summary>
        /// Used only to construct PdfReport during export.
        /// </summary>
        private UIDocument uiDocument;
        /// <summary>
        /// Created in BuildLayout and refilled by UpdateResults; it is null until BuildLayout runs.
        /// </summary>
        private StackPanel contentPanel;
        private bool isConfirmed;

        /// <summary>
        /// False unless the IES export button was clicked; the close button and the window's own
        /// close leave it false, so a caller can read it after the window closes to tell how it
        /// ended.
        /// </summary>
        public bool IsConfirmed
        {
            get => this.isConfirmed;
            private set { this.isConfirmed = value; }
        }

        /// <summary>
        /// Captured once from AnalysisSettings.Default when the window is created; the mode combo
        /// box and the check box write their changes into this object as they happen, not when the
        /// window closes.
        /// </summary>
        private readonly AnalysisSettings store = AnalysisSettings.Default;

        public AnalysisSettings Store => this.store;

        /// <summary>
        /// BuildLayout has to run first because it creates contentPanel, which UpdateResults then
        /// fills.
        /// </summary>
        public ReportWindow(UIDocument uidoc, List<ReviewItem> results)
        {
            this.uiDocument = uidoc;
            this.results = results;
            BuildLayout();
            UpdateResults();
        }

        private void BuildLayout()
        {
            ThemeHelper.ApplyWindowChrome(this, 1000, 700);
            Title = "Lighting Simulation Results";

            // 創建Grid佈局
            Grid mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // 標題欄
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // 內容區域
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // 按鈕欄

            // 添加標題
            Border titleBorder = ThemeHelper.CreateHeaderRow("\ud83d\udcca 燈光模擬結果", "照明品質分析報告", this);
            // Row 0 is sized Auto, so the header takes only its own height while the star-sized
            // row 1 takes the remaining space.
            Grid.SetRow(titleBorder, 0);
            mainGrid.Children.Add(titleBorder);

            // 創建滾動區域
            ScrollViewer scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(10),
                Background = Brushes.Transparent
            };

            // Kept in a field because UpdateResults clears and refills this panel after layout.
            contentPanel = new StackPanel();
            scrollViewer.Content = contentPanel;
            Grid.SetRow(scrollViewer, 1);
            mainGrid.Children.Add(scrollViewer);

            // 添加按鈕組
            StackPanel buttonPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(15)
            };

            // 導出按鈕
            Button exportPdfButton = new Button
            {
                Content = "\ud83d\udcc8 導出 Word 報告",
                Width = 150,
                Height = 35,
                Margin = new Thickness(0, 0, 10, 0)
            };
            ThemeHelper.StyleButton(exportPdfButton, true);
            exportPdfButton.Click += ExportPdfButton_Click;
            buttonPanel.Children.Add(exportPdfButton);

            // 添加色彩對應系統下拉框
            TextBlock systemLabel = new TextBlock
            {
                Text = "色彩對應系統:",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
                Foreground = new SolidColorBrush(ThemeHelper.TextPrimary)
            };
            buttonPanel.Children.Add(systemLabel);

            ComboBox systemComboBox = new ComboBox
            {
                Width = 100,
                Height = 28,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            ThemeHelper.StyleComboBox(systemComboBox);

            // 添加選項
            string[] systemOptions = { "\u2605 DIALux", "DIALux", "\u2605 ReLUX", "ReLUX" };
            foreach (string option in systemOptions)
            {
                systemComboBox.Items.Add(option);
            }

            // The combo box index doubles as the ColorMode value, so the four options must stay in
            // the same order as enum values 0 to 3; for example, a stored mode of 2 selects the
            // third option. The SelectionChanged handler is attached after this assignment, so the
            // initial selection does not write back to Store.
            systemComboBox.SelectedIndex = (int)Store.Mode;

            // 事件處理
            systemComboBox.SelectionChanged += (s, e) =>
            {
                // 將索引轉換回枚舉值
                Store.Mode = (ColorMode)systemComboBox.SelectedIndex;
            };

            buttonPanel.Children.Add(systemComboBox);


            // 添加去重XYZ複選框
            System.Windows.Controls.CheckBox deduplicateCheckBox = new System.Windows.Controls.CheckBox
            {
                Content = "\ud83d\udd04 去重 XYZ 值",
                IsChecked = Store.ShowValues,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
                ToolTip = "當啟用時，相同的X,Y,Z值將被視為重複並從計算中移除"
            };
            ThemeHelper.StyleCheckBox(deduplicateCheckBox);
            // IsChecked was set from Store.ShowValues before these handlers were attached, so only
            // user clicks change the setting: checking writes true and unchecking writes false.
            deduplicateCheckBox.Checked += (s, e) => Store.ShowValues = true;
            deduplicateCheckBox.Unchecked += (s, e) => Store.ShowValues = false;
            buttonPanel.Children.Add(deduplicateCheckBox);

            Button exportIesButton = new Button
            {
                Content = "\ud83d\udca1 導出全部 IES 檔案",
                Width = 170,
                Height = 35,
                Margin = new Thickness(0, 0, 10, 0),
                ToolTip = "導出所有分析面向的IES光度檔案，每個面向導出100%、50%和25%三個功率級別（近光習慣80%）"
            };
            ThemeHelper.StyleButton(exportIesButton, false);
            // Nothing in this class exports IES files; OnAccept only sets IsConfirmed and closes
            // the window.
            exportIesButton.Click += OnAccept;
            buttonPanel.Children.Add(exportIesButton);

            Button closeButton = new Button
            {
                Content = "關閉",
                Width = 100,
                Height = 35
            };
            ThemeHelper.StyleButton(closeButton, false);
            // Closing through this button leaves IsConfirmed false.
            closeButton.Click += OnCancel;
            buttonPanel.Children.Add(closeButton);

            Grid.SetRow(buttonPanel, 2);
            mainGrid.Children.Add(buttonPanel);

            // The grid becomes the window content inside the themed card, with the title on top,
            // results in the stretching middle row and the buttons at the bottom.
            Content = ThemeHelper.WrapInShadowCard(mainGrid, 970, 670);
        }

        /// <summary>
        /// Rebuilds the whole content panel from results: it clears the old children, adds the
        /// summary first, then one card per result in list order. Calling it again therefore
        /// replaces the content rather than appending to it.
        /// </summary>
        private void UpdateResults()
        {
            // Returns early if called before BuildLayout has created the panel.
            if (contentPanel == null) return;

            contentPanel.Children.Clear();

            AddOverallSummary(contentPanel);

            // 為每個平面顯示結果
            foreach (var result in results)
            {
                AddResultCard(contentPanel, result);
            }
        }

        /// <summary>
        /// Builds the totals block shown above the cards from the whole results list. AddResultRow
        /// gives every row the same label width, so the values line up.
        /// </summary>
        private void AddOverallSummary(StackPanel parent)
        {
            Border overallBorder = new Border
            {
                BorderBrush = new SolidColorBrush(ThemeHelper.BorderGray),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 20),
                Padding = new Thickness(15),
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(Color.FromRgb(255, 255, 255))
            };

            StackPanel overallPanel = new StackPanel();
            ThemeHelper.ApplyTextForeground(overallPanel);

            TextBlock overallTitle = new TextBlock
            {
                Text = "\ud83d\udcca 總體分析報告",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(ThemeHelper.TextPrimary),
                Margin = new Thickness(0, 0, 0, 15)
            };
            overallPanel.Children.Add(overallTitle);

            // 計算總體統計
            int goodCount = results.Count(r => r.IsCompliant());
            // LINQ Average throws on an empty sequence, so an empty list yields 0 instead. For
            // example, two results averaging 200 and 300 give 250.
            double avgIlluminance = results.Count > 0 ? results.Average(r => r.AverageIlluminance()) : 0;
            // This is a sum, not an average: power densities of 4 and 6 give 10, and dividing by
            // the 250 average gives 0.04, which F1 displays as 0.0.
            double totalPowerDensity = results.Sum(r => r.PowerDensity());
            // The guard shows 0 instead of dividing when the average illuminance is zero or negative,
            // which includes an empty result list.
            double powerDensityPerLux = avgIlluminance > 0 ? totalPowerDensity / avgIlluminance : 0;

            AddResultRow(overallPanel, "📏 分析面向數量:", results.Count.ToString());
            AddResultRow(overallPanel, "✅ 優良面向:", $"{goodCount} / {results.Count}");
            AddResultRow(overallPanel, "📏 總平均照度:", $"{avgIlluminance:F1} 尺燭光");
            AddResultRow(overallPanel, "📏 總平均光通量:", $"{totalPowerDensity:F1} 流明");
            AddResultRow(overallPanel, "📏 總平均光通量密度:", $"{powerDensityPerLux:F1} 流明/平方米");

            // With an empty list, goodCount and results.Count are both 0, so the all-good text and
            // the green colour are shown.
            TextBlock statusText = new TextBlock
            {
                Text = goodCount == results.Count ? "\ud83d\ude0a 整體照明品質優良" : "\ud83d\ude0a 部分面向需要調整",
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(goodCount == results.Count ? ThemeHelper.SuccessGreen : ThemeHelper.DangerRed),
                Margin = new Thickness(0, 15, 0, 0)
            };
            overallPanel.Children.Add(statusText);

            overallBorder.Child = overallPanel;
            parent.Children.Add(overallBorder);
        }

        /// <summary>
        /// Builds one bordered card per result: a header with the name and verdict, an optional
        /// description, and a two-column stats grid. Sample lines, per-criterion lines and remarks
        /// follow, each added only when it has data. The border and verdict colour both come from
        /// result.IsCompliant().
        /// </summary>
        private void AddResultCard(StackPanel parent, ReviewItem result)
        {
            var qualityColor = result.IsCompliant() ? ThemeHelper.SuccessGreen : ThemeHelper.DangerRed;

            Border resultBorder = new Border
            {
                BorderBrush = new SolidColorBrush(qualityColor),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Margin = new Thickness(0, 0, 0, 12),
                Padding = new Thickness(15),
                Background = new SolidColorBrush(Color.FromRgb(255, 255, 255))
            };

            StackPanel resultPanel = new StackPanel();
            ThemeHelper.ApplyTextForeground(resultPanel);

            // 標題
            Border headerBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 29, 78, 216)),
                BorderBrush = new SolidColorBrush(qualityColor),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 0, 0, 8),
                Margin = new Thickness(0, 0, 0, 12)
            };

            StackPanel headerStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            TextBlock titleText = new TextBlock
            {
                Text = "\ud83d\udcca 分析面向: " + result.RoomName(),
                FontSize = 15,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(ThemeHelper.TextPrimary)
            };
            headerStack.Children.Add(titleText);

            TextBlock verdictText = new TextBlock
            {
                Text = result.IsCompliant() ? "✅ 合格" : "❌ 不合格",
                FontSize = 13,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = new SolidColorBrush(qualityColor),
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            headerStack.Children.Add(verdictText);

            headerBorder.Child = headerStack;
            resultPanel.Children.Add(headerBorder);

            // 描述
            if (!string.IsNullOrEmpty(result.ActivityName()))
            {
                // Shown only when ActivityName() is neither null nor empty, so the card never gets
                // a blank description line.
                TextBlock descText = new TextBlock
                {
                    Text = "📝 描述: " + result.ActivityName(),
                    FontStyle = FontStyles.Italic,
                    Margin = new Thickness(0, 0, 0, 10),
                    Foreground = new SolidColorBrush(ThemeHelper.TextMuted)
                };
                resultPanel.Children.Add(descText);
            }

            // 結果統計表格
            Grid statsGrid = new Grid
            {
                Margin = new Thickness(0, 4, 0, 8)
            };
            // Two equal columns and five Auto rows give ten cells; rows 0 to 3 hold the measured
            // values and row 4 holds UGR and area.
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            statsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            statsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // AddStatCell takes the row before the column, so this first block fills the left
            // column from top to bottom.
            AddStatCell(statsGrid, 0, 0, "平均照度", $"{result.AverageIlluminance():F1} 尺燭光");
            AddStatCell(statsGrid, 1, 0, "平均光通量", $"{result.Illuminance():F1} 流明");
            AddStatCell(statsGrid, 2, 0, "最大照度", $"{result.MaximumIlluminance():F1}");
            AddStatCell(statsGrid, 3, 0, "分析點數", result.Criteria().Count.ToString());

            // This block fills the right column, rows 0 to 3.
            AddStatCell(statsGrid, 0, 1, "實際採樣點", $"{result.LuminaireCount()}");
            AddStatCell(statsGrid, 1, 1, "最小照度", $"{result.MinimumIlluminance():F1}");
            AddStatCell(statsGrid, 2, 1, "光通量密度", $"{result.PowerDensity():F2} 流明/平方米");
            AddStatCell(statsGrid, 3, 1, "發光效率", $"{result.TotalPower():F1} lm/W");

            string ugrText;
            // The UGR text has three cases: not applicable when glare is excluded, a value, or a
            // note when no value exists. Values below 10 show as "< 10" and others with two
            // decimals, so 9.5 shows "< 10" and 19.237 shows 19.24. A null rating with a null
            // GlareNote falls back to the fixed no-analysis text.
            if (result.IncludeGlare())
            {
                ugrText = result.GlareRating().HasValue ? (result.GlareRating().Value < 10 ? "< 10" : $"{result.GlareRating().Value:F2}") :
                         $"無眩光 ({result.GlareNote() ?? "無眩光分析"})";
            }
            else
            {
                ugrText = "不適用";
            }
            AddStatCell(statsGrid, 4, 0, "UGR", ugrText);

            // A zero or negative area shows N/A; a positive one uses default number formatting
            // rather than a fixed number of decimals.
            AddStatCell(statsGrid, 4, 1, "有效面積", result.RoomArea() > 0 ? $"{result.RoomArea()}" : "N/A");

            resultPanel.Children.Add(statsGrid);

            // 採樣數據表格
            if (result.Samples() != null && result.Samples().Any())
            {
                TextBlock sampleHeaderText = new TextBlock
                {
                    Text = "📊 測量點數據:",
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(ThemeHelper.TextSecondary),
                    Margin = new Thickness(0, 10, 0, 4)
                };
                resultPanel.Children.Add(sampleHeaderText);

                // 顯示所有採樣點（數據量不大）
                var samplesToShow = result.Samples();
                // Every sample gets its own line, with no limit. The number shown is IndexOf plus
                // one, where IndexOf gives the position of the first entry equal to this sample,
                // so the first sample is point 1.
                foreach (var sample in samplesToShow)
                {
                    TextBlock sampleText = new TextBlock
                    {
                        Text = $"  點 {samplesToShow.IndexOf(sample) + 1}: {sample.Value} 尺燭光,  資訊: {sample.PositionZ},   CandelaPoint: X = {sample.PositionX:F2}, Y = {sample.PositionY:F2}",
                        Margin = new Thickness(10, 2, 0, 2),
                        FontSize = 11,
                        Foreground = new SolidColorBrush(ThemeHelper.TextPrimary)
                    };
                    resultPanel.Children.Add(sampleText);
                }
            }

            // 計算推導
            if (result.Criteria() != null && result.Criteria().Count > 1)  // 至少2個指標
            {
                // Reached only when Criteria() has two or more entries; with exactly one entry,
                // the count cell still shows 1 but no step lines appear.
                TextBlock stepsHeaderText = new TextBlock
                {
                    Text = "🔢 詳細計算過程:",
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(ThemeHelper.TextSecondary),
                    Margin = new Thickness(0, 12, 0, 4)
                };
                resultPanel.Children.Add(stepsHeaderText);

                // 顯示所有指標
                foreach (var step in result.Criteria())
                {
                    // Each step is coloured by its own IsCompliant(), independently of whether the
                    // whole result is compliant.
                    var stepColor = step.IsCompliant() ? ThemeHelper.SuccessGreen : ThemeHelper.DangerRed;
                    // Each line mixes per-step values with result.GridSpacing(), so the last
                    // figure is the same on every line of one card.
                    TextBlock stepText = new TextBlock
                    {
                        Text = $"  指標 {step.Height():F1}: 照度={step.Illuminance():F1}, CU={step.Uniformity():F2}, 面積={result.GridSpacing():F1}",
                        Margin = new Thickness(10, 2, 0, 2),
                        FontSize = 11,
                        Foreground = new SolidColorBrush(stepColor)
                    };
                    resultPanel.Children.Add(stepText);
                }
            }

            // 錯誤信息
            if (!string.IsNullOrEmpty(result.Remarks()))
            {
                // The same Remarks() text is labelled as source details in green for compliant
                // results and as an error in red otherwise.
                SolidColorBrush remarksBrush = result.IsCompliant() ? new SolidColorBrush(ThemeHelper.SuccessGreen) : new SolidColorBrush(ThemeHelper.DangerRed);
                // The header text and colour follow the verdict, while the remarks body below
                // always uses the muted colour.
                TextBlock errorHeaderText = new TextBlock
                {
                    Text = result.IsCompliant() ? "✅ 數據來源詳情:" : "❌ 錯誤詳情:",
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Foreground = remarksBrush,
                    Margin = new Thickness(0, 10, 0, 4)
                };
                resultPanel.Children.Add(errorHeaderText);

                TextBlock errorText = new TextBlock
                {
                    Text = result.Remarks(),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(10, 0, 0, 0),
                    FontSize = 11,
                    Foreground = new SolidColorBrush(ThemeHelper.TextMuted)
                };
                resultPanel.Children.Add(errorText);
            }

            // The finished card goes into the parent passed in, which is contentPanel when called
            // from UpdateResults.
            resultBorder.Child = resultPanel;
            parent.Children.Add(resultBorder);
        }

        /// <summary>
        /// Places one label-over-value cell at the given row and column. The grid must already
        /// define that row and column, as the ten cells in AddResultCard do.
        /// </summary>
        private void AddStatCell(Grid grid, int row, int col, string label, string value)
        {
            StackPanel cell = new StackPanel { Margin = new Thickness(5) };
            cell.Background = new SolidColorBrush(Color.FromRgb(246, 248, 250));

            TextBlock labelText = new TextBlock
            {
                Text = label,
                FontWeight = System.Windows.FontWeights.SemiBold,
                FontSize = 9,
                Foreground = new SolidColorBrush(ThemeHelper.TextMuted),
                Margin = new Thickness(6, 5, 6, 1)
            };
            cell.Children.Add(labelText);

            TextBlock valueText = new TextBlock
            {
                Text = value,
                FontSize = 13,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(ThemeHelper.TextPrimary),
                Margin = new Thickness(6, 0, 6, 6)
            };
            cell.Children.Add(valueText);

            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, col);
            grid.Children.Add(cell);
        }

        /// <summary>
        /// Adds one horizontal label/value row; the fixed 260 label width keeps the values aligned
        /// across all summary rows.
        /// </summary>
        private void AddResultRow(StackPanel parent, string label, string value)
        {
            StackPanel rowPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Margin = new Thickness(0, 4, 0, 4)
            };

            TextBlock labelText = new TextBlock
            {
                Text = label,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Width = 260,
                Foreground = new SolidColorBrush(ThemeHelper.TextSecondary)
            };
            rowPanel.Children.Add(labelText);

            TextBlock valueText = new TextBlock
            {
                Text = value,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(ThemeHelper.TextPrimary)
            };
            rowPanel.Children.Add(valueText);

            parent.Children.Add(rowPanel);
        }

        /// <summary>
        /// Exports through two dialogs in sequence. The header dialog supplies the project name,
        /// info, author, reviewer, standard and number, then the save dialog supplies the path. Any
        /// exception from the dialogs, report generation or the success message is shown as a
        /// failure message instead of propagating.
        /// </summary>
        private void ExportPdfButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 顯示報告標題對話框
                HeaderDialog dialog = new HeaderDialog();
                // Cancelling or closing the header dialog ends the export before any file is
                // chosen.
                if (dialog.ShowDialog() != true)
                    return;

                // The default file name embeds the current time in yyyyMMdd_HHmmss form, so a time
                // of 14:05:09 contributes 140509 and exports made in different seconds get
                // distinct names.
                SaveFileDialog pdfDialog = new SaveFileDialog
                {
                    Filter = "PDF (*.pdf)|*.pdf",
                    FileName = $"照明模擬報告_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"
                };

                // Cancelling the save dialog ends the export silently, with no message.
                if (pdfDialog.ShowDialog() == true)
                {
                    // A new PdfReport is built for each export from the stored UIDocument, and it
                    // receives the same results list the window displays.
                    PdfReport pdfReport = new PdfReport(uiDocument);
                    // 使用用戶在對話框中選擇的設置
                    pdfReport.Generate(results, dialog.ProjectName, dialog.ProjectInfo, dialog.Author, dialog.Reviewer, dialog.Standard, pdfDialog.FileName, dialog.ProjectNumber);

                    // Shown before the file is opened, so the user sees the success message even
                    // if opening the file fails.
                    MessageDialog.ShowMessage("導出成功", "成功", "Word 報告已導出至: " + pdfDialog.FileName, "OK");

                    try
                    {
                        // UseShellExecute opens the file with the app associated with .pdf. Any
                        // failure here is ignored because the report is already saved and the
                        // success message has been shown.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(pdfDialog.FileName) { UseShellExecute = true });
                    }
                    catch
                    {
                        // 靜默處理錯誤
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.ShowMessage("錯誤", "失敗", "導出 Word 報告失敗: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// The flag is set before Close, so it is already true once closing completes and the
        /// caller reads it.
        /// </summary>
        private void OnAccept(object sender, RoutedEventArgs e)
        {
            IsConfirmed = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Leaves IsConfirmed at its default of false.
            Close();
        }
    }
}
