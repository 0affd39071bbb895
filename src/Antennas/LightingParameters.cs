/*
 * Plain data classes for a room and its luminaires, with no behaviour of their own. Room2 carries
 * the room's dimensions, lighting figures and a list of Measurement items. LuminaireEntry pairs a
 * LuminaireInfo with a quantity, notes and placement values.
 */
using System.Collections.Generic;
using RevitLightingPlugin.Models;

namespace Antennas
{
    public class Room2
    {
        public string Title { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Length { get; set; }
        public double WorkplaneHeight { get; set; }
        public double Spacing { get; set; }
        public double MaintenanceFactor { get; set; }
        public string Label { get; set; }
        public int LampCount { get; set; }
        public double Wattage { get; set; }
        public bool IsDaylit { get; set; }
        public bool IsEmergency { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check unless a caller
        /// assigns null.
        /// </summary>
        public List<Measurement> Luminaires { get; set; } = new List<Measurement>();
        public double Illuminance { get; set; }
        public double TargetLux { get; set; }
    }

    public class Measurement
    {
        public int Index { get; set; }
        public string Tag { get; set; }
        public int Sequence { get; set; }
        public double Lumens { get; set; }
        public double Watts { get; set; }
    }

    public class LuminaireEntry
    {
        public LuminaireInfo Info { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Starts empty, like Room2.Luminaires, so notes can be appended straight away.
        /// </summary>
        public List<string> Notes { get; set; } = new List<string>();
        public double Offset { get; set; }
        public double Angle { get; set; }
    }
}
