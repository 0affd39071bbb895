/*
 * Holds one sample's position, a normal given as three components, and a value, all as public
 * fields.
 */
namespace App.Folders
{
    public class SampleMetrics
    {
        public double PositionX;
        public double PositionY;
        public double PositionZ;
        public double NormalX;
        public double NormalY;
        public double NormalZ;
        public double Value;
    }
}
