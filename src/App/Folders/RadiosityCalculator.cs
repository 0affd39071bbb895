/*
 * Estimates diffuse inter-reflection inside an axis-aligned box. CreatePatches tiles the six inner
 * faces of a bounding box into rectangular patches with inward normals. BuildFormFactors estimates
 * patch-to-patch form factors by casting seeded, cosine-weighted rays. SolveRadiosity then
 * iterates radiosity on the patches in place, and ComputeIrradiance sums the patches'
 * contributions at a point. The patch list and the form-factor matrix must keep the same indexing
 * throughout. Positions are in feet, while patch areas are stored in square meters.
 */
using System;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using Antennas;

namespace App.Folders
{
    public class RadiosityCalculator
    {
        /// <summary>
        /// The fixed default seed makes ray sampling, and so the form factors, repeatable for the
        /// same patches and call order. Reusing one instance continues the same random sequence.
        /// </summary>
        public RadiosityCalculator(int seed = 42)
        {
            this.random = new Random(seed);
        }

        public List<SurfacePatch> CreatePatches(BoundingBoxXYZ boundingBox, double patchSize, LightingCalculator calculator)
        {
            List<SurfacePatch> list = new List<SurfacePatch>();
            // patchSize arrives in meters and is converted to feet to match the box coordinates;
            // 1.0 m becomes about 3.28 ft.
            double patchSizeFt = patchSize / 0.3048;

            double minX = boundingBox.Min.X;
            double maxX = boundingBox.Max.X;
            double minY = boundingBox.Min.Y;
            double maxY = boundingBox.Max.Y;
            double minZ = boundingBox.Min.Z;
            double maxZ = boundingBox.Max.Z;

            // Each normal points into the box: the floor at minZ faces +Z, the ceiling at maxZ
            // faces -Z, and each wall faces the opposite wall. Ray casting and irradiance both
            // depend on this orientation.
            this.AddFaceGrid(list, minX, maxX, minY, maxY,
                (u, v) => new XYZ(u, v, minZ),
                new XYZ(0.0, 0.0, 1.0), new XYZ(1.0, 0.0, 0.0), new XYZ(0.0, 1.0, 0.0),
                patchSizeFt, calculator.FloorReflectance, LightingKind.EQ);

            this.AddFaceGrid(list, minX, maxX, minY, maxY,
                (u, v) => new XYZ(u, v, maxZ),
                new XYZ(0.0, 0.0, -1.0), new XYZ(1.0, 0.0, 0.0), new XYZ(0.0, 1.0, 0.0),
                patchSizeFt, calculator.CeilingReflectance, LightingKind.Eq);

            this.AddFaceGrid(list, minX, maxX, minZ, maxZ,
                (u, v) => new XYZ(u, minY, v),
                new XYZ(0.0, 1.0, 0.0), new XYZ(1.0, 0.0, 0.0), new XYZ(0.0, 0.0, 1.0),
                patchSizeFt, calculator.WallReflectance, LightingKind.Er);

            this.AddFaceGrid(list, minX, maxX, minZ, maxZ,
                (u, v) => new XYZ(u, maxY, v),
                new XYZ(0.0, -1.0, 0.0), new XYZ(1.0, 0.0, 0.0), new XYZ(0.0, 0.0, 1.0),
                patchSizeFt, calculator.WallReflectance, LightingKind.ER);

            this.AddFaceGrid(list, minY, maxY, minZ, maxZ,
                (u, v) => new XYZ(minX, u, v),
                new XYZ(1.0, 0.0, 0.0), new XYZ(0.0, 1.0, 0.0), new XYZ(0.0, 0.0, 1.0),
                patchSizeFt, calculator.WallReflectance, LightingKind.Es);

            this.AddFaceGrid(list, minY, maxY, minZ, maxZ,
                (u, v) => new XYZ(maxX, u, v),
                new XYZ(-1.0, 0.0, 0.0), new XYZ(0.0, 1.0, 0.0), new XYZ(0.0, 0.0, 1.0),
                patchSizeFt, calculator.WallReflectance, LightingKind.ES);

            return list;
        }

        private void AddFaceGrid(List<SurfacePatch> list, double u1, double u2, double v1, double v2,
            FacePointSampler pointFactory, XYZ normal, XYZ tangentU, XYZ tangentV,
            double patchSize, double reflectance, LightingKind face)
        {
            // patchSize must be positive, or the loops never advance. The last row and column are
            // clipped to the face edge: a 10 ft span with 3.28 ft steps gives strips of 3.28,
            // 3.28, 3.28 and about 0.16 ft.
            for (double u = u1; u < u2; u += patchSize)
            {
                double u_dim = Math.Min(patchSize, u2 - u);
                double u_center = u + u_dim * 0.5;
                
                for (double v = v1; v < v2; v += patchSize)
                {
                    double v_dim = Math.Min(patchSize, v2 - v);
                    double v_center = v + v_dim * 0.5;
                    
                    // Dimensions are in feet, but the area is stored in square meters, which
                    // ComputeIrradianceAlongNormal pairs with distances in meters.
                    double area_sqm = (u_dim * 0.3048) * (v_dim * 0.3048);
                    
                    SurfacePatch patch = new SurfacePatch();
                    patch.SetPosition(pointFactory(u_center, v_center));
                    patch.SetNormal(normal);
                    patch.SetUAxis(tangentU);
                    patch.SetVAxis(tangentV);
                    patch.SetHalfSizeU(u_dim * 0.5);
                    patch.SetHalfSizeV(v_dim * 0.5);
                    patch.SetArea(area_sqm);
                    patch.SetReflectance(reflectance);
                    patch.SetFace(face);
                    list.Add(patch);
                }
            }
        }

        /// <summary>
        /// Row i holds the fraction of i's rays whose first hit is each other patch, so 16 of 64
        /// rays hitting j give F[i, j] = 0.25. Rays that hit nothing are lost, so a row can sum to
        /// less than 1, and F[i, i] stays 0.
        /// </summary>
        public double[,] BuildFormFactors(List<SurfacePatch> patches)
        {
            int count = patches.Count;
            double[,] formFactors = new double[count, count];
            PatchArrays arrays = new PatchArrays(patches);

            for (int i = 0; i < count; i++)
            {
                // The origin is lifted off the surface along the normal. Patches on the same face
                // then yield a negative t and are rejected.
                double ox = arrays.PositionX[i] + arrays.NormalX[i] * SurfaceOffset;
                double oy = arrays.PositionY[i] + arrays.NormalY[i] * SurfaceOffset;
                double oz = arrays.PositionZ[i] + arrays.NormalZ[i] * SurfaceOffset;

                for (int r = 0; r < RaysPerPatch; r++)
                {
                    double dx, dy, dz;
                    this.SampleCosineDirection(arrays, i, out dx, out dy, out dz);
                    
                    int hitIdx = RadiosityCalculator.FindNearestHit(ox, oy, oz, dx, dy, dz, arrays, i);
                    if (hitIdx >= 0)
                    {
                        formFactors[i, hitIdx] += 1.0 / RaysPerPatch;
                    }
                }
            }

            return formFactors;
        }

        /// <summary>
        /// Lifts a uniform disk point of radius sqrt(u) onto the hemisphere with height sqrt(1 -
        /// u), which gives cosine weighting, and then expresses it in the patch's U, V and normal
        /// frame. The height is never negative, so rays leave on the normal side. The direction is
        /// unit length only when the three axes are orthonormal, as the axis-aligned ones from
        /// CreatePatches are.
        /// </summary>
        private void SampleCosineDirection(PatchArrays arrays, int i, out double dx, out double dy, out double dz)
        {
            double u = this.random.NextDouble();
            double v = this.random.NextDouble();
            
            double r = Math.Sqrt(u);
            double theta = 2.0 * Math.PI * v;

            double xLocal = r * Math.Cos(theta);
            double yLocal = r * Math.Sin(theta);
            double zLocal = Math.Sqrt(Math.Max(0.0, 1.0 - u));

            double tx = arrays.UAxisX[i], ty = arrays.UAxisY[i], tz = arrays.UAxisZ[i];
            double ux = arrays.VAxisX[i], uy = arrays.VAxisY[i], uz = arrays.VAxisZ[i];
            double nx = arrays.NormalX[i], ny = arrays.NormalY[i], nz = arrays.NormalZ[i];

            dx = xLocal * tx + yLocal * ux + zLocal * nx;
            dy = xLocal * ty + yLocal * uy + zLocal * ny;
            dz = xLocal * tz + yLocal * uz + zLocal * nz;
        }

        /// <summary>
        /// Intersects the ray with each patch's plane and keeps the nearest hit that lies inside
        /// that patch's rectangle, returning -1 when nothing is hit. Which way the target patch
        /// faces is not tested.
        /// </summary>
        private static int FindNearestHit(double ox, double oy, double oz, double dx, double dy, double dz,
            PatchArrays arrays, int ignoreIdx)
        {
            double closestT = double.MaxValue;
            int closestIdx = -1;

            for (int j = 0; j < arrays.PatchCount; j++)
            {
                if (j == ignoreIdx) continue;

                double nx = arrays.NormalX[j], ny = arrays.NormalY[j], nz = arrays.NormalZ[j];
                double denominator = nx * dx + ny * dy + nz * dz;
                
                // Rays nearly parallel to a patch's plane are skipped, so the division never uses
                // a value close to zero.
                if (Math.Abs(denominator) < 1e-9) continue;

                double cx = arrays.PositionX[j] - ox;
                double cy = arrays.PositionY[j] - oy;
                double cz = arrays.PositionZ[j] - oz;

                double t = (nx * cx + ny * cy + nz * cz) / denominator;
                // Hits no farther than the offset distance, and hits no nearer than the best so
                // far, are discarded.
                if (t <= SurfaceOffset || t >= closestT) continue;

                double hitX = ox + dx * t;
                double hitY = oy + dy * t;
                double hitZ = oz + dz * t;

                double diffX = hitX - arrays.PositionX[j];
                double diffY = hitY - arrays.PositionY[j];
                double diffZ = hitZ - arrays.PositionZ[j];

                // The hit point is projected onto the patch's own axes, and it lies on the patch
                // when both coordinates are within the half sizes.
                double u = arrays.UAxisX[j] * diffX + arrays.UAxisY[j] * diffY + arrays.UAxisZ[j] * diffZ;
                double v = arrays.VAxisX[j] * diffX + arrays.VAxisY[j] * diffY + arrays.VAxisZ[j] * diffZ;

                if (Math.Abs(u) <= arrays.HalfSizeU[j] && Math.Abs(v) <= arrays.HalfSizeV[j])
                {
                    closestT = t;
                    closestIdx = j;
                }
            }

            return closestIdx;
        }

        /// <summary>
        /// The list must be non-empty, because Max throws on an empty sequence. Each pass sets B_i
        /// = reflectance_i × (emission_i + Σ F[i, j] × B_j). Patches are updated in place, so later
        /// patches in a pass already see the new values of earlier ones. For example, reflectance
        /// 0.5 and emission 100 start at 50.
        /// </summary>
        public void SolveRadiosity(List<SurfacePatch> patches, double[,] formFactors)
        {
            int count = patches.Count;

            for (int i = 0; i < count; i++)
            {
                patches[i].SetRadiosity(patches[i].GetReflectance() * patches[i].GetEmission());
            }

            for (int iter = 0; iter < MaxIterations; iter++)
            {
                double maxDelta = 0;

                for (int i = 0; i < count; i++)
                {
                    double gathered = 0;
                    for (int j = 0; j < count; j++)
                    {
                        gathered += formFactors[i, j] * patches[j].GetRadiosity();
                    }

                    double newRadiosity = patches[i].GetReflectance() * (patches[i].GetEmission() + gathered);
                    maxDelta = Math.Max(maxDelta, Math.Abs(newRadiosity - patches[i].GetRadiosity()));
                    patches[i].SetRadiosity(newRadiosity);
                }

                double maxRadiosity = patches.Max(p => p.GetRadiosity());
                // Iteration stops once the largest change in a pass is under 1% of the brightest
                // patch. If every radiosity stays near zero, all passes run.
                if (maxRadiosity > 1e-9 && (maxDelta / maxRadiosity) < ConvergenceThreshold)
                    break; 
            }
        }

        public static double ComputeIrradiance(XYZ point, List<SurfacePatch> patches)
        {
            // With an upward +Z normal, only patches above the point's horizontal plane
            // contribute.
            return RadiosityCalculator.ComputeIrradianceAlongNormal(point, new XYZ(0.0, 0.0, 1.0), patches);
        }

        /// <summary>
        /// Each patch contributes radiosity / π × cos at the patch × cos at the point × area /
        /// distance², with the distance converted to meters, and no occlusion is checked. A
        /// downward-facing patch overhead at 1 m, with radiosity 100 and area 1 m², adds 100 / π ≈
        /// 31.8.
        /// </summary>
        public static double ComputeIrradianceAlongNormal(XYZ point, XYZ normal, List<SurfacePatch> patches)
        {
            double irradiance = 0.0;

            foreach (SurfacePatch item in patches)
            {
                double dx = item.GetPosition().X - point.X;
                double dy = item.GetPosition().Y - point.Y;
                double dz = item.GetPosition().Z - point.Z;
                double distFt = Math.Sqrt(dx * dx + dy * dy + dz * dz);

                // Patches within 0.01 ft are skipped, so the distance never comes close to zero.
                if (distFt < 0.01) continue;

                double invDist = 1.0 / distFt;
                double dirX = dx * invDist;
                double dirY = dy * invDist;
                double dirZ = dz * invDist;

                // The patch must face the point and the point's normal must face the patch;
                // otherwise the patch adds nothing.
                double cosSrc = -(item.GetNormal().X * dirX + item.GetNormal().Y * dirY + item.GetNormal().Z * dirZ);
                if (cosSrc <= 0.0) continue;

                double cosDst = normal.X * dirX + normal.Y * dirY + normal.Z * dirZ;
                if (cosDst <= 0.0) continue;

                double distM = distFt * 0.3048;
                irradiance += (item.GetRadiosity() / Math.PI) * cosSrc * cosDst * item.GetArea() / (distM * distM);
            }

            return irradiance;
        }

        /// <summary>
        /// Maps a face's grid coordinates to a 3D point, with the third coordinate fixed at that
        /// face's plane.
        /// </summary>
        private delegate XYZ FacePointSampler(double u, double v);

        private readonly Random random;

        /// <summary>
        /// Each hit adds 1/64 to a form factor, so estimates come in steps of about 0.0156.
        /// </summary>
        private const int RaysPerPatch = 64;

        private const int MaxIterations = 6;

        private const double ConvergenceThreshold = 0.01;

        /// <summary>
        /// In feet, like positions. It both lifts ray origins and sets the minimum accepted hit
        /// distance.
        /// </summary>
        private const double SurfaceOffset = 0.002;

        /// <summary>
        /// Copies patch data into flat arrays once per BuildFormFactors call, so the ray loops
        /// avoid repeated getter calls. It is a snapshot, so later edits to patches do not reach
        /// it.
        /// </summary>
        private sealed class PatchArrays
        {
            public readonly int PatchCount;
            public readonly double[] PositionX;
            public readonly double[] PositionY;
            public readonly double[] PositionZ;
            public readonly double[] NormalX;
            public readonly double[] NormalY;
            public readonly double[] NormalZ;
            public readonly double[] UAxisX;
            public readonly double[] UAxisY;
            public readonly double[] UAxisZ;
            public readonly double[] VAxisX;
            public readonly double[] VAxisY;
            public readonly double[] VAxisZ;
            public readonly double[] HalfSizeU;
            public readonly double[] HalfSizeV;

            public PatchArrays(List<SurfacePatch> list)
            {
                this.PatchCount = list.Count;
                this.PositionX = new double[this.PatchCount];
                this.PositionY = new double[this.PatchCount];
                this.PositionZ = new double[this.PatchCount];
                this.NormalX = new double[this.PatchCount];
                this.NormalY = new double[this.PatchCount];
                this.NormalZ = new double[this.PatchCount];
                this.UAxisX = new double[this.PatchCount];
                this.UAxisY = new double[this.PatchCount];
                this.UAxisZ = new double[this.PatchCount];
                this.VAxisX = new double[this.PatchCount];
                this.VAxisY = new double[this.PatchCount];
                this.VAxisZ = new double[this.PatchCount];
                this.HalfSizeU = new double[this.PatchCount];
                this.HalfSizeV = new double[this.PatchCount];

                for (int i = 0; i < this.PatchCount; i++)
                {
                    SurfacePatch patch = list[i];
                    this.PositionX[i] = patch.GetPosition().X;
                    this.PositionY[i] = patch.GetPosition().Y;
                    this.PositionZ[i] = patch.GetPosition().Z;
                    this.NormalX[i] = patch.GetNormal().X;
                    this.NormalY[i] = patch.GetNormal().Y;
                    this.NormalZ[i] = patch.GetNormal().Z;
                    this.UAxisX[i] = patch.GetUAxis().X;
                    this.UAxisY[i] = patch.GetUAxis().Y;
                    this.UAxisZ[i] = patch.GetUAxis().Z;
                    this.VAxisX[i] = patch.GetVAxis().X;
                    this.VAxisY[i] = patch.GetVAxis().Y;
                    this.VAxisZ[i] = patch.GetVAxis().Z;
                    this.HalfSizeU[i] = patch.GetHalfSizeU();
                    this.HalfSizeV[i] = patch.GetHalfSizeV();
                }
            }
        }
    }
}
