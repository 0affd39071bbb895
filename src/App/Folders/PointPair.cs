namespace App.Folders
{
    /// <summary>
    /// One grid point of the working plane, in feet, with the illuminance computed there;
    /// MeasurePoints holds a list of these.
    /// </summary>
    public class PointPair
    {
        public double X() { return this.x; }
        public void X(double value) { this.x = value; }

        public double Y() { return this.y; }
        public void Y(double value) { this.y = value; }

        public double Z() { return this.z; }
        public void Z(double value) { this.z = value; }

        public double Lux() { return this.lux; }
        public void Lux(double value) { this.lux = value; }

        private double x;
        private double y;
        private double z;
        private double lux;
    }
}
