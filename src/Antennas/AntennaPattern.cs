/*
 * Parses IES photometric text files into a PatternRecord and looks up interpolated candela values
 * from it. Load reads all lines once and passes a running line index through ParseMetadata,
 * ParseTilt and ParseNumericParams, each returning where the next stage begins. ParseCandelaArray
 * then pools every remaining number into the angle lists and candela rows, and ComputeStatistics
 * summarizes the table. GetIntensity maps a requested direction onto the record's angle grids,
 * uses FindAngleRange to bracket it on each axis, and blends four table entries. IsPatternFile is
 * a quick header check that does no parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Localization;

namespace Antennas;

/// <summary>
/// IES（.ies）文件解析器。
/// 支持光强分布的提取与插值。
/// </summary>
public class AntennaPattern
{
    /// <summary>
    /// 光强插值（支持环向环接双端插值）
    /// 参考 IES 标准与光线计算基础规范文档：
    /// 1. 精确反算当前方向在球坐标系中对应的 Theta（垂直仰角）与 Phi（水平方位角）
    /// 2. 寻址找到包裹 Target Theta 与 Target Phi 的四个最近角度坐标节点
    /// 3. 双线性插值 (Bilinear Interpolation) 还原最终发光强度
    /// </summary>
    public static double GetIntensity(PatternRecord profile, double targetTheta, double targetPhi)
    {
        // HorizontalAngles is the phi axis and the outer index of CandelaTable; VerticalAngles is
        // the theta axis and the inner index. This matches the row layout built in
        // ParseCandelaArray.
        var horizontalAngles = profile.HorizontalAngles;
        var verticalAngles = profile.VerticalAngles;

        // Missing or empty angle lists return 0 rather than throwing. A record whose numeric
        // header had fewer than 10 values ends up this way, because both counts stay 0.
        if (horizontalAngles == null || verticalAngles == null || horizontalAngles.Count == 0 ||
            verticalAngles.Count == 0 || profile.CandelaTable == null)
            return 0;

        // For the spherical kind, the caller's theta and phi become a unit vector, which is then
        // re-expressed as an azimuth and an elevation about different axes. The table axes are
        // therefore not the caller's angles.
        if (profile.CoordinateSystem == SystemKind.Spherical)
        {
            double thetaRad = targetTheta * Math.PI / 180.0;
            double phiRad = targetPhi * Math.PI / 180.0;
            // Example: theta 90 and phi 0 give x 1, y 0 and pole 0, so the new phi is atan2(1, 0)
            // = 90 and the new theta is asin(0) = 0.
            double xPart = Math.Sin(thetaRad) * Math.Cos(phiRad);
            double yPart = Math.Sin(thetaRad) * Math.Sin(phiRad);
            double poleRad = Math.Cos(thetaRad);
            targetPhi = Math.Atan2(xPart, poleRad) * 180.0 / Math.PI;
            // Clamping y to [-1, 1] stops rounding error from pushing Asin out of its domain and
            // returning NaN.
            targetTheta = Math.Asin(Math.Max(-1, Math.Min(1, yPart))) * 180.0 / Math.PI;

            // Atan2 yields -180..180 and Asin yields -90..90. A grid starting at zero or above
            // covers only one side, so negative results are mirrored onto it.
            if (horizontalAngles[0] >= 0)
                targetPhi = Math.Abs(targetPhi);
            if (verticalAngles[0] >= 0)
                targetTheta = Math.Abs(targetTheta);
        }
        else
        {
            // Adding 360 before the second modulo handles negative input: -30 gives (-30 + 360) %
            // 360 = 330.
            targetPhi = (targetPhi % 360 + 360) % 360; // 水平方位角归一化到 0-360

            // 环向对称裁剪：当水平角范围是 90° 或 180° 时利用扇形镜像对称性
            double phiMax = horizontalAngles[horizontalAngles.Count - 1];
            // The half-degree tolerance accepts last angles such as 89.9 or 90.2. With a 0-90
            // grid, 270 folds to 90 and 135 folds to 45. With a 0-180 grid, 270 folds to 90.
            if (Math.Abs(phiMax - 90) < 0.5)
            {
                if (targetPhi > 180) targetPhi = 360 - targetPhi;
                if (targetPhi > 90) targetPhi = 180 - targetPhi;
            }
            else if (Math.Abs(phiMax - 180) < 0.5)
            {
                if (targetPhi > 180) targetPhi = 360 - targetPhi;
            }
        }

        // Phi may wrap from the last horizontal angle back to the first only for non-spherical
        // kinds; theta never wraps. Each call yields two bracketing indices and a fraction from 0
        // to 1.
        FindAngleRange(horizontalAngles, targetPhi, profile.CoordinateSystem != SystemKind.Spherical,
            out int p1, out int p2, out double phiT);
        FindAngleRange(verticalAngles, targetTheta, false,
            out int t1, out int t2, out double thetaT);

        // 四点取值：递归插值 Lerp(P1->P2, Lerp(T1->T2))
        double i11 = GetVal(p1, t1);
        double i12 = GetVal(p1, t2);
        double i21 = GetVal(p2, t1);
        double i22 = GetVal(p2, t2);

        // Theta is interpolated first along each phi column, then phi blends the two results.
        // CandelaMultiplier scales the final value.
        double res1 = i11 + thetaT * (i12 - i11);
        double res2 = i21 + thetaT * (i22 - i21);

        // Example: i11 100, i12 200, i21 300 and i22 400 with thetaT 0.5 and phiT 0.25 give res1
        // 150 and res2 350, so the result is 150 + 0.25 * 200 = 200 before the multiplier.
        return (res1 + phiT * (res2 - res1)) * profile.CandelaMultiplier;

        // The outer index is the phi position and the inner index is the theta position.
        double GetVal(int p, int t) => profile.CandelaTable[p][t];
    }

    /// <summary>
    /// Brackets target within an ascending angle list so that the value equals angles[i1] + t *
    /// (angles[i2] - angles[i1]). A target at or below the first angle, or any target against a
    /// single-entry list, clamps to index 0 with t 0.
    /// </summary>
    private static void FindAngleRange(List<double> angles, double target, bool isWrap,
        out int i1, out int i2, out double t)
    {
        i1 = i2 = 0;
        t = 0;
        int count = angles.Count;

        if (count == 1 || target <= angles[0])
            return;

        // Above the last angle the result clamps to the last index, unless wrapping is on and a
        // real gap remains back to the first angle.
        if (target >= angles[count - 1])
        {
            i1 = i2 = count - 1;
            if (!isWrap) return;

            // Example: angles 0..350 in 10-degree steps give gap 360 - 350 + 0 = 10, so target 355
            // yields i1 = last, i2 = 0 and t = 0.5. A grid that ends at 360 has gap 0 and stays
            // clamped.
            double gap = 360 - angles[count - 1] + angles[0];
            if (gap > 0.5)
            {
                i2 = 0;
                t = (target - angles[count - 1]) / gap;
            }

            return;
        }

        // The linear scan returns the first interval containing target. A target equal to an
        // interior angle therefore lands at the end of the earlier interval with t 1.
        for (int k = 0; k < count - 1; k++)
        {
            if (target >= angles[k] && target <= angles[k + 1])
            {
                i1 = k;
                i2 = k + 1;
                double range = angles[k + 1] - angles[k];
                // Duplicate neighbouring angles give a zero range, and using t 0 avoids dividing
                // by zero.
                t = range > 0 ? (target - angles[k]) / range : 0;
                return;
            }
        }
    }

    /// <summary>解析 .ies 文件（增强标签容错和单双行读取流机制）</summary>
    public static PatternRecord Load(string filePath)
    {
        // This check sits outside the try, so FileNotFoundException reaches the caller unwrapped.
        // Any failure during parsing is rethrown with the path in the message and the original
        // exception as its inner exception.
        if (!File.Exists(filePath))
            throw new FileNotFoundException("未找到文件：" + filePath);

        var profile = new PatternRecord();
        profile.FilePath = filePath;
        profile.FileName = Path.GetFileName(filePath);

        try
        {
            // The stages must run in this order, because each one returns the line index where the
            // next begins.
            string[] lines = File.ReadAllLines(filePath, System.Text.Encoding.UTF8);
            int idx = 0;

            // 1. 元数据（Manufacturer 等）
            idx = ParseMetadata(lines, idx, profile);
            // 2. TILT
            idx = ParseTilt(lines, idx);
            // 3. 数值型参数行
            idx = ParseNumericParams(lines, idx, profile);
            // 4. 光强数组
            ParseCandelaArray(lines, idx, profile);
            // 5. 统计
            ComputeStatistics(profile);

            return profile;
        }
        catch (Exception ex)
        {
            throw new Exception("解析 IES 文件失败（" + filePath + "）：" + ex.Message, ex);
        }
    }

    /// <summary>
    /// Reads bracketed keyword lines up to the [TILT] line and returns that line's index, or
    /// lines.Length when there is none, so ParseTilt starts on it. Lines without a leading bracket
    /// are ignored, and a repeated key overwrites the earlier value.
    /// </summary>
    private static int ParseMetadata(string[] lines, int startIdx, PatternRecord profile)
    {
        int i = startIdx;
        for (; i < lines.Length; i++)
        {
            string trimmed = lines[i].Trim();
            if (trimmed.StartsWith("[TILT]", StringComparison.OrdinalIgnoreCase))
                break;

            if (trimmed.StartsWith("["))
            {
                int endBracket = trimmed.IndexOf(']');
                if (endBracket > 0)
                {
                    // The key is upper-cased before matching, so the localized keys in the default
                    // branch match only if they equal that upper-case form. The value is whatever
                    // follows the closing bracket.
                    string key = trimmed.Substring(1, endBracket - 1).Trim().ToUpper();
                    string value = trimmed.Substring(endBracket + 1).Trim();

                    switch (key)
                    {
                        case "LUMINAIRE":
                            profile.Description = value;
                            break;
                        case "MANUFAC":
                        case "MANUFACTURER":
                            profile.Manufacturer = value;
                            break;
                        case "CATALOG":
                            profile.Standard = value;
                            break;
                        case "DATE":
                        {
                            // An unparseable date leaves ReleaseDate null.
                            if (DateTime.TryParse(value, out DateTime dt))
                                profile.ReleaseDate = dt;
                            break;
                        }
                        default:
                        {
                            if (key == Strings.ModelKey() || key == Strings.ModelAltKey())
                                profile.Model = value;
                            else if (key == Strings.CommentKey() || key == Strings.CommentAltKey())
                                profile.Comment = value;
                            else if (key == Strings.StandardAltKey())
                                profile.Standard = value;
                            else if (key == Strings.TypeKey() || key == Strings.TypeAltKey())
                                profile.LuminaireType = value;
                            else if (key == Strings.DateAltKey())
                            {
                                if (DateTime.TryParse(value, out DateTime altDate))
                                    profile.ReleaseDate = altDate;
                            }
                            else if (key == Strings.FrequencyKey())
                            {
                                // Takes the first run of digits and dots, so "3000lm" gives 3000. A
                                // lone dot fails TryParse and is skipped.
                                var m = Regex.Match(value, @"[\d.]+");
                                if (m.Success && double.TryParse(m.Value,
                                        System.Globalization.NumberStyles.Any,
                                        System.Globalization.CultureInfo.InvariantCulture, out double w))
                                    profile.LumensPerLamp = w;
                            }
                            break;
                        }
                    }
                }
            }
        }

        return i;
    }

    /// <summary>
    /// Expects startIdx at or before the [TILT] line. If that line does not contain NONE, the very
    /// next line is returned as the start of the numeric parameters. If no [TILT] line exists,
    /// lines.Length is returned and the later stages read nothing.
    /// </summary>
    private static int ParseTilt(string[] lines, int startIdx)
    {
        int i = startIdx;
        for (; i < lines.Length; i++)
        {
            if (lines[i].Trim().StartsWith("[TILT]", StringComparison.OrdinalIgnoreCase))
            {
                // "NONE" is matched case-sensitively. Blank lines after it are skipped, and the
                // index of the next line with text, the first numeric parameter line, is returned.
                if (lines[i].Contains("NONE"))
                {
                    i++;
                    while (i < lines.Length && string.IsNullOrWhiteSpace(lines[i]))
                        i++;
                    return i;
                }

                return i + 1;
            }
        }

        return i;
    }

    /// <summary>
    /// Gathers numbers from whole lines until at least 13 are collected, so each line is consumed
    /// entirely, and tokens that do not parse are dropped. The order follows the IES header: lamp
    /// count, lumens per lamp, multiplier, vertical and horizontal counts, photometric type, units,
    /// width, length, height, ballast factor, ballast-lamp factor and input watts.
    /// </summary>
    private static int ParseNumericParams(string[] lines, int startIdx, PatternRecord profile)
    {
        int i = startIdx;
        var nums = new List<double>();

        while (i < lines.Length && nums.Count < 13)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrWhiteSpace(line)) { i++; continue; }

            string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string t in tokens)
            {
                if (double.TryParse(t,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out double v))
                    nums.Add(v);
            }

            i++;
        }

        // With fewer than 10 numbers the record keeps its defaults, including zero angle counts,
        // so no angles or candela rows are read later.
        if (nums.Count >= 10)
        {
            profile.LampCount = (int)nums[0];
            // Lumens per lamp found in the header take priority over this value.
            if (profile.LumensPerLamp <= 0) profile.LumensPerLamp = nums[1];

            double multiplier = nums[2];
            // A zero or negative multiplier falls back to 1, so GetIntensity does not zero out or
            // flip every value.
            profile.CandelaMultiplier = multiplier > 0 ? multiplier : 1.0;
            // The int cast truncates counts, so 2.9 becomes 2.
            profile.VerticalAngleCount = (int)nums[3];
            profile.HorizontalAngleCount = (int)nums[4];

            // These enum casts do not validate. A value outside 1-3 gives an unnamed SystemKind,
            // which GetIntensity treats like the non-spherical kinds.
            profile.CoordinateSystem = (SystemKind)(int)nums[5];
            profile.Units = (GainUnit)(int)nums[6];

            profile.Width = nums[7];
            profile.Length = nums[8];
            profile.Height = nums[9];

            if (nums.Count >= 11) profile.BallastFactor = nums[10];
            if (nums.Count >= 12) profile.BallastLampFactor = nums[11];
            if (nums.Count >= 13) profile.InputWatts = nums[12];

            // Example: 2 lamps at 1500 lm give TotalLumens 3000, and with InputWatts 40, Efficacy
            // becomes 75. With a zero or negative lamp count, the per-lamp figure is used as the
            // total.
            if (profile.LampCount > 0)
                profile.TotalLumens = profile.LumensPerLamp * profile.LampCount;
            else if (profile.LumensPerLamp > 0)
            {
                profile.TotalLumens = profile.LumensPerLamp;
                // With no lamp count, LampCount becomes 1 so that TotalLumens equals LumensPerLamp.
                profile.LampCount = 1;
            }

            // Without a positive wattage, Efficacy stays 0 and no division by zero occurs.
            if (profile.InputWatts > 0)
                profile.Efficacy = profile.TotalLumens / profile.InputWatts;
        }

        return i;
    }

    /// <summary>
    /// Pools every number from startIdx to the end of the file, regardless of line breaks, then
    /// slices the pool in order. Example: counts 3 and 2 consume 3 + 2 + 2 * 3 = 11 numbers, and
    /// any extra trailing numbers are ignored.
    /// </summary>
    private static void ParseCandelaArray(string[] lines, int startIdx, PatternRecord profile)
    {
        int i = startIdx;
        var allValues = new List<double>();

        for (; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrWhiteSpace(line)) continue;

            string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string t in tokens)
            {
                if (double.TryParse(t,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out double v))
                    allValues.Add(v);
            }
        }

        int pos = 0;
        // Each slice stops early if the pool runs out, so an angle list can be shorter than its
        // declared count.
        for (int j = 0; j < profile.VerticalAngleCount && pos < allValues.Count; j++)
            profile.VerticalAngles.Add(allValues[pos++]);

        for (int j = 0; j < profile.HorizontalAngleCount && pos < allValues.Count; j++)
            profile.HorizontalAngles.Add(allValues[pos++]);

        // One row is always added per horizontal angle. If values run out, the row is shorter or
        // empty.
        for (int j = 0; j < profile.HorizontalAngleCount; j++)
        {
            var row = new List<double>();
            for (int k = 0; k < profile.VerticalAngleCount && pos < allValues.Count; k++)
                row.Add(allValues[pos++]);
            profile.CandelaTable.Add(row);
        }
    }

    /// <summary>
    /// Max, min and average are taken over the raw table entries, before CandelaMultiplier is
    /// applied. An empty table, or rows that are all empty, leave them at 0.
    /// </summary>
    private static void ComputeStatistics(PatternRecord profile)
    {
        if (profile.CandelaTable.Count == 0) return;

        var flat = profile.CandelaTable.SelectMany(x => x).ToList();
        if (flat.Count == 0) return;

        profile.MaxCandela = flat.Max();
        profile.MinCandela = flat.Min();
        profile.AverageCandela = flat.Average();
    }

    /// <summary>
    /// Reads at most the first 20 lines lazily and returns true if any of them contains [TILT] in
    /// any letter case. Any I/O error gives false.
    /// </summary>
    public static bool IsPatternFile(string filePath)
    {
        try
        {
            if (!File.Exists(filePath)) return false;
            string[] headerLines = File.ReadLines(filePath).Take(20).ToArray();
            return headerLines.Any(l => l.ToUpper().Contains("[TILT]"));
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Holds everything Load extracts; header fields the file does not set keep their defaults.
    /// </summary>
    public class PatternRecord
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public string Standard { get; set; }
        public string LuminaireType { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public int LampCount { get; set; }
        public double LumensPerLamp { get; set; }
        public double TotalLumens { get; set; }
        public double InputWatts { get; set; }
        public double Efficacy { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Defaults to 1, so intensities stay unscaled when the numeric header is missing.
        /// </summary>
        public double CandelaMultiplier { get; set; } = 1.0;
        public double BallastFactor { get; set; }
        public double BallastLampFactor { get; set; }
        public int VerticalAngleCount { get; set; }
        public int HorizontalAngleCount { get; set; }
        public SystemKind CoordinateSystem { get; set; }
        public GainUnit Units { get; set; }
        public List<double> VerticalAngles { get; set; }
        public List<double> HorizontalAngles { get; set; }
        /// <summary>
        /// Indexed [horizontal][vertical], with one row per HorizontalAngles entry.
        /// </summary>
        public List<List<double>> CandelaTable { get; set; }
        public double MaxCandela { get; set; }
        public double MinCandela { get; set; }
        public double AverageCandela { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so the parsers can append to them directly.
        /// </summary>
        public PatternRecord()
        {
            VerticalAngles = new List<double>();
            HorizontalAngles = new List<double>();
            CandelaTable = new List<List<double>>();
        }

        public override string ToString()
        {
            // Null text fields concatenate as empty strings; labels and number formats come from
            // Strings.
            return Manufacturer + Strings.RecordSeparator() + Description + Strings.RecordSuffix()
                + Strings.SpanLabel() + TotalLumens.ToString(Strings.NumberFormat())
                + Strings.StepLabel() + InputWatts.ToString(Strings.NumberFormat())
                + Strings.RatioLabel() + Efficacy.ToString(Strings.RatioFormat())
                + Strings.RatioSuffix() + Strings.ModelLabel() + Model;
        }
    }

    /// <summary>
    /// Values match the integer read from the units field of the numeric header.
    /// </summary>
    public enum GainUnit
    {
        Degrees = 1,
        Radians = 2,
    }

    /// <summary>
    /// Values match the photometric type integer read from the numeric header; only Spherical
    /// changes how GetIntensity maps directions.
    /// </summary>
    public enum SystemKind
    {
        Planar = 1,
        Spherical = 2,
        Cylindrical = 3,
    }
}
