/*
 * Writes a list of luminaire results to a text file in one of two layouts. The first is a
 * semicolon-separated table with one header line and one row per result. The second is a readable
 * summary with overall totals followed by one block per result. Both methods create or overwrite
 * the file as UTF-8. Each wraps any failure, including errors opening the path, in a new Exception
 * whose message prefixes the original message and keeps it as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Antennas
{
    /// <summary>
    /// Export CSV simple du résultat photométrique.
    /// </summary>
    public class ReportWriter
    {
        /// <summary>
        /// Exporte juste les résultats
        /// </summary>
        public static void WriteDataFile(List<LuminaireResult> results, string filePath)
        {
            // The try also covers creating the StreamWriter, so an invalid or locked path comes
            // out as the wrapped exception.
            try
            {
                // With append set to false an existing file is overwritten. Encoding.UTF8 writes a
                // byte-order mark at the start of the file.
                using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    // En-tête
                    writer.WriteLine(Localization.Strings.eA());
                    
                    // Données
                    foreach (var result in results)
                    {
                        // The columns are fixed in order. Flux and illuminance use the localized
                        // format string, the two coefficients and AidePhotometrique get two
                        // decimals, and Puissance uses its default text. The last column is one of
                        // two localized words chosen by Utilise.
                        writer.WriteLine($"{result.Fabricant};{result.Reference};{result.FluxLumineux.ToString(Localization.Strings.aP())};{result.Puissance};{result.CoefficientUtilisation:0.00};{result.CoefficientMaintenance:0.00};{result.AidePhotometrique:0.00};{result.EclairementMoyen.ToString(Localization.Strings.aP())};{(result.Utilise ? Localization.Strings.eb() : Localization.Strings.eB())}");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erreur export CSV: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Exporte les résultats avec formules
        /// </summary>
        public static void WriteSummaryReport(List<LuminaireResult> results, string filePath)
        {
            try
            {
                using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    writer.WriteLine("RÉSULTATS DU CALCUL PHOTOMÉTRIQUE");
                    writer.WriteLine("Généré par RevitLightingPlugin");
                    writer.WriteLine();
                    writer.WriteLine($"{Localization.Strings.ed()}{DateTime.Now:dd/MM/yyyy HH:mm:ss}");
                    // These totals are computed over the whole list: the result count, how many
                    // are in use, total flux and total power. An empty list gives zeros
                    // throughout.
                    writer.WriteLine($"{Localization.Strings.ee()}{results.Count}");
                    writer.WriteLine($"{Localization.Strings.eF()}{results.Count(r => r.Utilise)}");
                    writer.WriteLine($"{Localization.Strings.ef()}{results.Sum(r => r.FluxLumineux).ToString(Localization.Strings.aP())}{Localization.Strings.bq()}");
                    writer.WriteLine($"{Localization.Strings.eG()}{results.Sum(r => r.Puissance)}");
                    writer.WriteLine();
                    writer.WriteLine("DÉTAIL DES RÉSULTATS");
                    writer.WriteLine("================================");
                    writer.WriteLine();
                    
                    // Each result gets a block of eight lines followed by a blank line separating
                    // it from the next.
                    foreach (var result in results)
                    {
                        writer.WriteLine($"{Localization.Strings.eh()}{result.Fabricant}{Localization.Strings.Ch()}{result.Reference}{Localization.Strings.BG()}");
                        writer.WriteLine($"{Localization.Strings.eI()}{result.FluxLumineux.ToString(Localization.Strings.aP())}{Localization.Strings.bq()}");
                        writer.WriteLine($"{Localization.Strings.ei()}{result.Puissance}");
                        writer.WriteLine($"{Localization.Strings.eJ()}{result.CoefficientUtilisation:0.00}{Localization.Strings.bY()}");
                        writer.WriteLine($"{Localization.Strings.ej()}{result.CoefficientMaintenance:0.00}{Localization.Strings.bY()}");
                        writer.WriteLine($"{Localization.Strings.eK()}{result.AidePhotometrique:0.00}{Localization.Strings.bY()}");
                        writer.WriteLine($"{Localization.Strings.ek()}{result.EclairementMoyen.ToString(Localization.Strings.aP())}");
                        writer.WriteLine(Localization.Strings.eL() + (result.Utilise ? Localization.Strings.eM() : Localization.Strings.el()));
                        writer.WriteLine();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erreur export CSV avec formules: " + ex.Message, ex);
            }
        }
    }
}
