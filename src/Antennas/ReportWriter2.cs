/*
 * Builds one HTML report from a list of review items and writes it to filePath as UTF-8 text. The
 * page has inline CSS, a summary of counts, sums and averages over all items, and a table with one
 * row per item. A recommendations list appears only when some items fail IsCompliant(), followed
 * by a footer. Each item's values come from calls such as TotalPower() and RoomName() made while
 * the page is built. Any exception is rethrown wrapped in a Russian-prefixed message, with the
 * original kept as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Antennas
{
    /// <summary>
    /// Сервис для генерации HTML-отчетов
    /// </summary>
    public class ReportWriter2
    {
        /// <summary>
        /// Генерирует HTML-отчет
        /// </summary>
        public static void WriteSummaryReport(List<ReviewItem> results, string filePath)
        {
            try
            {
                // The whole page is built in memory and written in a single call at the end. An
                // exception while building therefore leaves any existing file at filePath
                // untouched.
                StringBuilder html = new StringBuilder();

                // Заголовок HTML документа
                html.AppendLine("<!DOCTYPE html>");
                html.AppendLine("<html lang='ru'>");
                html.AppendLine("<head>");
                // This charset declaration matches the Encoding.UTF8 passed to File.WriteAllText,
                // which the Cyrillic text and emoji in the page need.
                html.AppendLine("    <meta charset='UTF-8'>");
                html.AppendLine("    <meta name='viewport' content='width=device-width, initial-scale=1.0'>");
                html.AppendLine("    <title>Отчет по светотехническому расчету</title>");
                
                // CSS стили
                html.AppendLine("    <style>");
                html.AppendLine("        body { font-family: Arial, sans-serif; margin: 20px; }");
                html.AppendLine("        h1 { color: #2c3e50; text-align: center; border-bottom: 3px solid #3498db; padding-bottom: 10px; }");
                html.AppendLine("        h2 { color: #34495e; margin-top: 30px; border-left: 4px solid #3498db; padding-left: 15px; }");
                html.AppendLine("        .summary { background: #ecf0f1; padding: 15px; border-radius: 5px; margin: 20px 0; }");
                html.AppendLine("        table { width: 100%; border-collapse: collapse; margin: 20px 0; box-shadow: 0 2px 5px rgba(0,0,0,0.1); }");
                html.AppendLine("        th { background-color: #3498db; color: white; padding: 12px; text-align: left; }");
                html.AppendLine("        td { padding: 10px; border: 1px solid #ddd; }");
                html.AppendLine("        tr:nth-child(even) { background-color: #f9f9f9; }");
                html.AppendLine("        tr:hover { background-color: #f1f1f1; }");
                // The success and warning classes colour the status cell chosen for each row in
                // the table loop.
                html.AppendLine("        .success { color: #27ae60; font-weight: bold; }");
                html.AppendLine("        .warning { color: #e74c3c; font-weight: bold; }");
                html.AppendLine("        .info { color: #7f8c8d; font-size: 0.9em; }");
                html.AppendLine("        .footer { margin-top: 40px; text-align: center; color: #95a5a6; font-size: 0.9em; }");
                html.AppendLine("    </style>");
                html.AppendLine("</head>");
                html.AppendLine("<body>");

                // Заголовок
                html.AppendLine("    <h1>📊 Отчет по светотехническому расчету</h1>");
                // The timestamp is local time at the moment the report is built.
                html.AppendLine($"    <p style='text-align:center; color: #7f8c8d;'>Дата: {DateTime.Now:dd.MM.yyyy HH:mm}</p>");

                // Сводка
                html.AppendLine("    <div class='summary'>");
                // The summary reads results directly, so a null list fails here and surfaces as
                // the wrapped exception.
                html.AppendLine($"        <p><strong>Всего помещений:</strong> {results.Count}</p>");
                html.AppendLine($"        <p><strong>Норматив соблюден:</strong> {results.Count(r => r.IsCompliant())}</p>");
                html.AppendLine($"        <p><strong>Норматив НЕ соблюден:</strong> {results.Count(r => !r.IsCompliant())}</p>");
                // The total is summed over all items. It is shown with one decimal, while power
                // density uses two.
                html.AppendLine($"        <p><strong>Общая эксплуатационная мощность:</strong> {results.Sum(r => r.TotalPower()):F1} Вт</p>");
                html.AppendLine($"        <p><strong>Всего светильников:</strong> {results.Sum(r => r.LuminaireCount())}</p>");
                // Both averages are plain means over the items, not weighted by area. For example,
                // rooms at 10 and 20 W/m² average to 15 whatever their sizes.
                html.AppendLine($"        <p><strong>Средняя мощность на помещение:</strong> {results.Average(r => r.PowerDensity()):F2} Вт/м²</p>");
                html.AppendLine($"        <p><strong>Средняя освещенность:</strong> {results.Average(r => r.AverageIlluminance()):F1} лк</p>");
                html.AppendLine("    </div>");

                // Таблица результатов
                html.AppendLine("    <h2>📋 Детальные результаты</h2>");
                html.AppendLine("    <table>");
                html.AppendLine("        <thead>");
                html.AppendLine("            <tr>");
                html.AppendLine("                <th>Название помещения</th>");
                html.AppendLine("                <th>№</th>");
                html.AppendLine("                <th>Мощность, Вт</th>");
                html.AppendLine("                <th>Светильников</th>");
                html.AppendLine("                <th>Уд. мощность, Вт/м²</th>");
                html.AppendLine("                <th>Площадь, м²</th>");
                html.AppendLine("                <th>Коэф. неравномерности</th>");
                html.AppendLine("                <th>Интерпол. нормы, лк</th>");
                html.AppendLine("                <th>Средняя освещенность, лк</th>");
                html.AppendLine("                <th>Норматив</th>");
                html.AppendLine("            </tr>");
                html.AppendLine("        </thead>");
                html.AppendLine("        <tbody>");

                // Rows follow list order. Each row's ten cells must stay in the same order as the
                // ten header cells above.
                foreach (var result in results)
                {
                    // The status is computed twice per row, once for the CSS class and once for
                    // the text.
                    string statusClass = result.IsCompliant() ? "success" : "warning";
                    string statusText = result.IsCompliant() ? "✅ СООТВЕТСТВУЕТ" : "❌ НЕ СООТВЕТСТВУЕТ";

                    html.AppendLine("            <tr>");
                    html.AppendLine($"                <td>{result.RoomName()}</td>");
                    html.AppendLine($"                <td>{result.RoomNumber()}</td>");
                    html.AppendLine($"                <td>{result.TotalPower():F1}</td>");
                    html.AppendLine($"                <td>{result.LuminaireCount()}</td>");
                    html.AppendLine($"                <td>{result.PowerDensity():F2}</td>");
                    html.AppendLine($"                <td>{result.RoomArea():F1}</td>");
                    html.AppendLine($"                <td>{result.Uniformity():F2}</td>");
                    // RequiredIlluminance() is rounded to whole lux, while measured illuminance keeps one
                    // decimal.
                    html.AppendLine($"                <td>{result.RequiredIlluminance():F0}</td>");
                    html.AppendLine($"                <td>{result.AverageIlluminance():F1}</td>");
                    html.AppendLine($"                <td class='{statusClass}'>{statusText}</td>");
                    html.AppendLine("            </tr>");
                }

                html.AppendLine("        </tbody>");
                html.AppendLine("    </table>");

                // Where keeps the original order, so the recommendation list names rooms in the
                // same order as the table.
                var notMeeting = results.Where(r => !r.IsCompliant()).ToList();
                if (notMeeting.Count > 0)
                {
                    // Рекомендации
                    html.AppendLine("    <h2>💡 Рекомендации</h2>");
                    html.AppendLine("    <ol>");
                    html.AppendLine($"        <li>Установить дополнительные светильники в помещениях, не соответствующих нормативу ({notMeeting.Count}):</li>");
                    html.AppendLine("        <ul>");
                    foreach (var room in notMeeting)
                    {
                        // Each non-compliant room is listed by name, followed by its Remarks()
                        // text in parentheses.
                        html.AppendLine($"            <li>{room.RoomName()} ({room.Remarks()})</li>");
                    }
                    html.AppendLine("        </ul>");
                    html.AppendLine("    </ol>");
                }

                // Подвал
                html.AppendLine("    <div class='footer'>");
                // The footer year comes from the same local clock as the timestamp in the header.
                html.AppendLine($"        <p>Отчет сгенерирован плагином Лайт-ИИП &copy; {DateTime.Now.Year}</p>");
                html.AppendLine("    </div>");

                html.AppendLine("</body>");
                html.AppendLine("</html>");

                // Сохранение файла
                File.WriteAllText(filePath, html.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Wrapping keeps the original exception as InnerException, and its message is
                // appended after the Russian prefix.
                throw new Exception($"Ошибка при генерации отчета: {ex.Message}", ex);
            }
        }
    }
}
