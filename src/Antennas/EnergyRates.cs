/*
 * A plain set of numeric rates with no logic of its own. Fee, Levy and Premium start at 10, 250
 * and 0.15, and every other rate starts at 0 until it is set.
 */
namespace Antennas
{
    public class EnergyRates
    {
        public double Peak { get; set; }
        public double OffPeak { get; set; }
        public double Shoulder { get; set; }
        public double Demand { get; set; }
        public double Standing { get; set; }
        public double Surcharge { get; set; }
        public double Tax { get; set; }
        public double Discount { get; set; }
        public double Inflation { get; set; }
        public double Escalation { get; set; }
        public double Margin { get; set; }
        public double Rebate { get; set; }
        public double Fee { get; set; } = 10d;
        public double Levy { get; set; } = 250d;
        public double Premium { get; set; } = 0.15;
    }
}
