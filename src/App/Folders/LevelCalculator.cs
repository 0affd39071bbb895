/*
 * Computes a unified glare rating for one observer from a list of light sources. Each source's
 * offset is turned into the observer's viewing frame, sources not above and ahead are skipped, and
 * each remaining source adds I²/(apparent area·distance²·position index²) to a sum. The result is
 * 8·log10(0.25/background luminance·sum). It is NaN for a non-positive background luminance and 0
 * when no source contributes, as with an empty list.
 */
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Folders
{
    /// <summary>
    /// 点光照计算
    /// </summary>
    public static class LevelCalculator
    {
        /// <summary>
        /// 计算UGR值（统一眩光值）
        /// </summary>
        /// <param name="observerPoint">观察者坐标</param>
        /// <param name="lightingSources">光源集合</param>
        /// <returns>UGR值，如果无法计算则返回double.NaN</returns>
        public static double ComputeGlareRating(Observer observerPoint, IList<LightSource> lightingSources)
        {
            if (observerPoint.BackgroundLuminance <= 0) return double.NaN;

            // 预先计算三角函数值
            double cosRotation = Math.Cos(observerPoint.Heading);
            // Rotating by Heading puts rx along the view direction and ry to its side; for
            // example, with Heading π/2 and offset (2, 1), rx = 1 and ry = −2.
            double sinRotation = Math.Sin(observerPoint.Heading);

            double sum = 0.0;
            foreach (var light in lightingSources)
            {
                // 计算相对坐标
                double dx = light.PositionX - observerPoint.PositionX;
                double dy = light.PositionY - observerPoint.PositionY;
                double dz = light.PositionZ - observerPoint.PositionZ;

                // 应用旋转变换
                double rx = dx * cosRotation + dy * sinRotation;
                double ry = -dx * sinRotation + dy * cosRotation;
                // The check below also needs rx above 0.01, so a source beside or behind the
                // observer adds nothing.
                double rz = dz;

                // 如果光源在观察者下方或同一水平面，跳过计算
                if (rz <= 0.01 || rx <= 0.01) continue;

                // 计算观察方向角度
                double dist = Math.Sqrt(rx * rx + ry * ry + rz * rz);
                // Both angles are in degrees: observerDelta is the tilt from vertical across the
                // view direction, and observerH is the angle from the view axis; with rz and rx
                // positive, each lies between 0 and 90.
                double observerDelta = Math.Atan2(Math.Abs(ry), rz) * 180.0 / Math.PI;
                double observerH = Math.Atan2(Math.Sqrt(ry * ry + rz * rz), rx) * 180.0 / Math.PI;

                // 计算位置指数
                double positionIndex = Math.Exp((35.2 - 0.31889 * observerDelta - 1.22 * Math.Exp(-(2.0 / 9.0) * observerDelta))
                    * 1e-3 * observerH + (21.0 + 0.26667 * observerDelta - 0.002963 * observerDelta * observerDelta) * 1e-5 * observerH * observerH);

                // theta is the angle at the source between straight down and the line to the
                // observer, 0 when the source is directly overhead; Max keeps rounding from giving
                // a negative square root.
                double costheta = rz / dist;
                double sintheta = Math.Sqrt(Math.Max(0, 1.0 - costheta * costheta));
                double theta = Math.Acos(costheta) * 180.0 / Math.PI;

                // 计算方位角
                double azimuth = Math.Atan2(-dy, -dx) - light.Rotation;
                
                // 将方位角标准化到0-360度范围
                double phi = ((azimuth * 180.0 / Math.PI) % 360 + 360) % 360;
                // 计算方位角的余弦和正弦值
                double cosPhi = Math.Cos(azimuth);
                // The azimuth uses the unrotated offset from source to observer, measured from the
                // source's Rotation; phi only shifts it into 0–360°, so −90° becomes 270°.
                double sinPhi = Math.Sin(azimuth);

                // 计算有效投影面积
                double area = light.IsCircular 
                    ? Math.PI * light.Width * light.Width / 4.0 
                    : light.Length * light.Width;
                // Example for a circular source: Width 0.6 gives an area of π·0.36/4 ≈ 0.283.
                double proj = light.IsCircular
                    ? light.Height * light.Width * sintheta
                    : light.Height * (light.Width * Math.Abs(sintheta * cosPhi) + 
                                     light.Length * Math.Abs(sintheta * sinPhi));
                
                // 计算视在面积
                double apparentArea = area * costheta + proj;
                // 如果视在面积太小，跳过计算
                if (apparentArea <= 1e-6) continue;

                // 计算光强
                double intensity = light.Pattern(theta, phi);
                // Pattern receives theta and phi in degrees; a source giving no positive intensity
                // toward the observer is skipped.
                if (intensity <= 0) continue;

                // 累加计算结果
                sum += (intensity * intensity) / (apparentArea * dist * dist) / (positionIndex * positionIndex);
            }

            // 计算UGR值
            // 如果光强累积值太小，返回0
            if (sum <= 0) return 0;
            // This is reached only with a positive sum, so the logarithm is finite. Example:
            // Background luminance 40 and sum 16000 give 0.25/40·16000 = 100, and 8·2 = 16.
            return 8.0 * Math.Log10(0.25 / observerPoint.BackgroundLuminance * sum);
        }
    }
}
