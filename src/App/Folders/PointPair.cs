namespace App.Folders
{
    /// <summary>
    /// A segment given by start and end coordinates; MeasurePoints holds a list of these.
    /// </summary>
    public class PointPair
    {
        public double StartX { get; set; }

        public double StartY { get; set; }

        public double EndX { get; set; }

        public double EndY { get; set; }
    }
}
