/*
 * Describes one group of identical luminaires through a count and stored per-unit figures. The two
 * totals are computed on each call from those figures, so they follow any later change to count,
 * flux or power.
 */
namespace Antennas
{
    /// <summary>
    /// One group of identical luminaires of a room.
    /// </summary>
    public class Finding
    {
        public string Name() { return this.name; }
        public void Name(string value) { this.name = value; }

        public string Manufacturer() { return this.manufacturer; }
        public void Manufacturer(string value) { this.manufacturer = value; }

        public string Reference() { return this.reference; }
        public void Reference(string value) { this.reference = value; }

        public int Count() { return this.count; }
        public void Count(int value) { this.count = value; }

        public int ColorTemperature() { return this.colorTemperature; }
        public void ColorTemperature(int value) { this.colorTemperature = value; }

        public double LuminousFlux() { return this.luminousFlux; }
        public void LuminousFlux(double value) { this.luminousFlux = value; }

        public double Power() { return this.power; }
        public void Power(double value) { this.power = value; }

        /// <summary>
        /// For example, 4 luminaires of 3600 each give 14400. The int count is widened to double
        /// before multiplying.
        /// </summary>
        public double TotalFlux() { return this.count * this.luminousFlux; }

        /// <summary>
        /// With 4 units of 36 each the result is 144; a count of 0 gives 0.
        /// </summary>
        public double TotalPower() { return this.count * this.power; }

        private string name;
        private string manufacturer;
        private string reference;
        private int count;
        private int colorTemperature;
        private double luminousFlux;
        private double power;
    }
}
