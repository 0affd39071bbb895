/*
 * Holds the settings for a lighting calculation and works out the maintenance factor from them.
 * EffectiveFactor uses MaintenanceFactor when it is a usable fraction and otherwise falls back to
 * LookupCoefficient, which reads a fixed table by the Mounting and Source enums. PrimaryHeight is
 * a view onto the first entry of WorkPlaneHeights. WithMaintenanceFactor and WithWorkPlaneHeight
 * return changed shallow copies and leave the instance they are called on as it was.
 */
using System.Collections.Generic;

namespace Antennas
{
    public class LightingCalculator
    {
        public const double DefaultCoefficient = 0.9;

        /// <summary>
        /// Rows are indexed by (int)Mounting and columns by (int)Source, giving 3 rows by 5
        /// columns. An enum value cast to an index outside that range makes the lookup throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly double[,] CoefficientTable = new double[,]
        {
            { 0.9, 0.88, 0.85, 0.8, 0.75 },
            { 0.87, 0.85, 0.82, 0.75, 0.7 },
            { 0.82, 0.8, 0.77, 0.7, 0.67 }
        };

        public double GridSpacing { get; set; }
        public List<double> WorkPlaneHeights { get; set; }

        /// <summary>
        /// The getter reads 0 when the list is null or empty. The setter creates the list if
        /// needed, then overwrites the first entry or appends one, so later heights are never
        /// touched.
        /// </summary>
        public double PrimaryHeight
        {
            get
            {
                if (WorkPlaneHeights == null || WorkPlaneHeights.Count <= 0)
                {
                    return 0d;
                }
                return WorkPlaneHeights[0];
            }
            set
            {
                if (WorkPlaneHeights == null)
                {
                    WorkPlaneHeights = new List<double>();
                }
                if (WorkPlaneHeights.Count > 0)
                {
                    WorkPlaneHeights[0] = value;
                    return;
                }
                WorkPlaneHeights.Add(value);
            }
        }

        public bool IsMetric { get; set; }
        public string Description { get; set; }
        public double Reflectance { get; set; }
        public double Depreciation { get; set; }
        public double MaintenanceFactor { get; set; }
        public LightSourceKind Source { get; set; }
        public MountingKind Mounting { get; set; }
        public ControlKind Control { get; set; }
        public bool HasEmergency { get; set; }
        public bool UseRadiosity { get; set; }
        public double CeilingReflectance { get; set; }
        public double WallReflectance { get; set; }
        public double FloorReflectance { get; set; }
        public double PatchSize { get; set; }
        public double WallMargin { get; set; }
        public int Stage { get; set; }

        public LightingCalculator()
        {
            GridSpacing = 1d;
            // Starts with one zero entry, so PrimaryHeight reads 0 and a set overwrites it.
            WorkPlaneHeights = new List<double> { 0d };
            IsMetric = true;
            Description = Localization.Strings.cp();
            Reflectance = 300d;
            Depreciation = 0.4;
            MaintenanceFactor = DefaultCoefficient;
            UseRadiosity = true;
            CeilingReflectance = 0.7;
            WallReflectance = 0.5;
            FloorReflectance = 0.2;
            Source = LightSourceKind.Led;
            Mounting = MountingKind.Recessed;
            PatchSize = 0.5;
            WallMargin = 0d;
        }

        /// <summary>
        /// Only a value in (0, 1] is taken as given. For example, 0.8 is returned as is, while 0,
        /// 1.2 or NaN fall through to the table, which yields 0.9 for Recessed and Led.
        /// </summary>
        public double EffectiveFactor()
        {
            if (MaintenanceFactor > 0d && MaintenanceFactor <= 1d)
            {
                return MaintenanceFactor;
            }
            return LookupCoefficient();
        }

        public LightingCalculator WithMaintenanceFactor(double value)
        {
            // MemberwiseClone is shallow, so the copy shares the same WorkPlaneHeights list with the
            // original.
            LightingCalculator copy = (LightingCalculator)MemberwiseClone();
            // Only the copy's factor changes. Because the list is shared, a later edit to the
            // copy's heights, such as through PrimaryHeight, also shows in the original.
            copy.MaintenanceFactor = value;
            return copy;
        }

        public LightingCalculator WithWorkPlaneHeight(double value, bool includeFloor)
        {
            LightingCalculator copy = (LightingCalculator)MemberwiseClone();
            // The copy gets a new list, so the original's WorkPlaneHeights stay untouched. For example, 5
            // gives [5, 0] and 0.005 gives [0.005].
            List<double> values = new List<double> { value };
            // With includeFloor false, or with a height below 0.01 (negative values included), the
            // list keeps the single requested height.
            if (includeFloor && value >= 0.01)
            {
                values.Add(0d);
            }
            copy.WorkPlaneHeights = values;
            return copy;
        }

        public double LookupCoefficient()
        {
            // Recessed and Led are both the first enum members (0), so the defaults read cell [0,
            // 0], which is 0.9.
            return CoefficientTable[(int)Mounting, (int)Source];
        }
    }

    /// <summary>
    /// Column of the coefficient table.
    /// </summary>
    public enum LightSourceKind
    {
        Led
    }

    /// <summary>
    /// Row of the coefficient table.
    /// </summary>
    public enum MountingKind
    {
        Recessed
    }

    public enum ControlKind
    {
        Standard,
        PlateeLongue,
        PlateeCarree
    }
}
