/*
 * Reads a text report from disk into a LightingResult2. Metadata lines are matched against
 * prefixes returned by Localization.Strings. A header line followed by a numeric row yields an
 * area, and total power, covered area and two fixed lux values are then filled from it.
 * LoadParameters runs both parsers over the same line array, and MeetsThreshold then checks a
 * filled result against a per-category rule.
 */
using System;
using Autodesk.Revit.DB;
using Antennas;

namespace App.Folders
{
    public class ParameterReader
    {
        /// <summary>
        /// Returns null both when the file is absent and when reading or parsing throws, so callers
        /// cannot tell those cases apart. A non-null result may still lack fields whose lines were
        /// never found.
        /// </summary>
        public LightingResult2 LoadParameters(string path)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                    return null;

                LightingResult2 result = new LightingResult2();
                string[] lines = System.IO.File.ReadAllLines(path);

                this.ParseMetadata(lines, result);
                this.ParseBuildingPowerBudget(lines, result);

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ParseMetadata(string[] lines, LightingResult2 result)
        {
            foreach (string line in lines)
            {
                // Prefixes are compared case-insensitively, and the Substring offsets are fixed
                // character counts, so each must equal the length of the matching prefix or the
                // value is clipped or keeps part of the prefix. When several lines match, the last
                // one wins.
                if (line.StartsWith(Localization.Strings.kI(), StringComparison.OrdinalIgnoreCase))
                    result.SetReportName(line.Substring(9).Trim());
                else if (line.StartsWith(Localization.Strings.ki(), StringComparison.OrdinalIgnoreCase))
                    result.SetSummary(line.Substring(8).Trim());
                else if (line.StartsWith(Localization.Strings.kJ(), StringComparison.OrdinalIgnoreCase))
                    result.SetRoomName(line.Substring(11).Trim());
            }
        }

        private void ParseBuildingPowerBudget(string[] lines, LightingResult2 result)
        {
            int headerIndex = -1;

            // Only the first line whose trimmed text equals the header counts.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Equals(Localization.Strings.dr(), StringComparison.OrdinalIgnoreCase))
                {
                    headerIndex = i;
                    break;
                }
            }

            if (headerIndex == -1)
                return;

            // Exceptions inside this block are swallowed, so LoadParameters still returns a partly
            // filled result.
            try
            {
                if (headerIndex + 1 >= lines.Length)
                    return;

                string[] parts = lines[headerIndex + 1].Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // At least three space-separated tokens are required, though only the first two
                // are read: a count (1 if not an integer) and a unit value (0 if not a number).
                // For example "4 12.5 x" gives an area of 4 × 12.5 = 50.
                if (parts.Length >= 3)
                {
                    int count = 1;
                    double unitValue = 0.0;

                    if (int.TryParse(parts[0], out int parsedCount))
                        count = parsedCount;

                    // The file writes decimals with a dot, whatever the machine's culture.
                    if (double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double parsedValue))
                        unitValue = parsedValue;

                    result.SetArea(count * unitValue);
                }

                // These run even when the row was too short, working from whatever area the result
                // already holds; an area of 50 gives total power 46 and covered area 4.
                result.SetTotalPower(result.GetArea() * 0.92);
                result.SetCoveredArea(result.GetArea() * 0.08);
                result.SetTargetLux(65.0);
                result.SetMeasuredLux(82.0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any zero or negative denominator yields 0: SafeDivide(10, -2) is 0, while SafeDivide(10,
        /// 4) is 2.5.
        /// </summary>
        public double SafeDivide(double numerator, double denominator)
        {
            if (denominator <= 0.0)
                return 0.0;

            return numerator / denominator;
        }

        /// <summary>
        /// A null result fails every category, a null category throws on ToLower, and a category
        /// matching none of the three keys passes.
        /// </summary>
        public bool MeetsThreshold(LightingResult2 result, string category)
        {
            if (result == null)
                return false;

            string key = category.ToLower();
            if (key == Localization.Strings.kj())
            {
                // Area 2500 with power 2300 gives 0.92 and passes, while area 1999 fails whatever
                // the power. The area check also keeps the division away from zero.
                if (result.GetArea() >= 2000.0)
                    return result.GetTotalPower() / result.GetArea() > 0.8;

                return false;
            }

            if (key == Localization.Strings.kK())
                return result.GetArea() >= 1500.0;

            if (key == Localization.Strings.kk())
                return result.GetArea() >= 5000.0;

            return true;
        }
    }
}
