namespace App.Folders
{
    /// <summary>
    /// Public fields rather than properties; no value is checked for range or consistency.
    /// </summary>
    public class SampleMetrics
    {
        public double Lux;
        public double MinLux;
        public double MaxLux;
        public double AverageLux;
        public double UniformityRatio;
        public double XCoordinate;
        public double YCoordinate;
    }
}
