using System.Collections.Generic;

namespace Antennas
{
    public class LightingCalculator
    {
        public const double DefaultCoefficient = 0.9;

        /// <summary>
        /// Rows are indexed by the Mounting value (0 to 2) and columns by the Source value (0 to
        /// 4). An enum value outside those ranges throws IndexOutOfRangeException.
        /// </summary>
        private static readonly double[,] CoefficientTable = new double[,]
        {
            { 0.9, 0.88, 0.85, 0.8, 0.75 },
            { 0.87, 0.85, 0.82, 0.75, 0.7 },
            { 0.82, 0.8, 0.77, 0.7, 0.67 }
        };

        public double Area { get; set; }
        public List<double> Values { get; set; }

        public double PrimaryValue
        {
            get
            {
                // A null or empty list reads as 0 rather than throwing.
                if (Values == null || Values.Count <= 0)
                {
                    return 0d;
                }
                return Values[0];
            }
            // Setting only replaces or adds the first element, so the list never grows past one
            // entry through this setter.
            set
            {
                if (Values == null)
                {
                    Values = new List<double>();
                }
                if (Values.Count > 0)
                {
                    Values[0] = value;
                    return;
                }
                Values.Add(value);
            }
        }

        public bool IsMetric { get; set; }
        public string Description { get; set; }
        public double Reflectance { get; set; }
        public double Depreciation { get; set; }
        public double DesignMargin { get; set; }
        public LightSourceKind Source { get; set; }
        public MountingKind Mounting { get; set; }
        public ControlKind Control { get; set; }
        public bool HasEmergency { get; set; }
        public bool IsOutdoor { get; set; }
        public double Altitude { get; set; }
        public double Temperature { get; set; }
        public double Humidity { get; set; }
        public double Reserve { get; set; }
        public double Hours { get; set; }
        public int Stage { get; set; }

        public LightingCalculator()
        {
            Area = 1d;
            // Starts with one zero entry, so PrimaryValue reads 0 and a set overwrites it.
            Values = new List<double> { 0d };
            IsMetric = true;
            Description = Localization.Strings.cp();
            Reflectance = 300d;
            Depreciation = 0.4;
            DesignMargin = DefaultCoefficient;
            IsOutdoor = true;
            Altitude = 0.7;
            Temperature = 0.5;
            Humidity = 0.2;
            Source = LightSourceKind.Led;
            Mounting = MountingKind.Recessed;
            Reserve = 0.5;
            Hours = 0d;
        }

        public double EffectiveFactor()
        {
            // A margin in (0, 1] is used as is. Zero, negative or above 1 falls back to the table.
            // The default 0.9 passes, so the table is skipped by default.
            if (DesignMargin > 0d && DesignMargin <= 1d)
            {
                return DesignMargin;
            }
            return LookupCoefficient();
        }

        public LightingCalculator WithReflectance(double value)
        {
            // MemberwiseClone is shallow, so the copy shares the same Values list with the
            // original.
            LightingCalculator copy = (LightingCalculator)MemberwiseClone();
            copy.DesignMargin = value;
            return copy;
        }

        public LightingCalculator WithValues(double value, bool appendZero)
        {
            LightingCalculator copy = (LightingCalculator)MemberwiseClone();
            // The copy gets a new list, so the original's Values stay untouched. For example, 5
            // gives [5, 0] and 0.005 gives [0.005].
            List<double> values = new List<double> { value };
            if (appendZero && value >= 0.01)
            {
                values.Add(0d);
            }
            copy.Values = values;
            return copy;
        }

        public double LookupCoefficient()
        {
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
