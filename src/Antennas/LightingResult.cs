/*
 * Carries the outcome of one energy calculation: the profile name and description, the hour
 * figures and factors used, and the derived consumption and consumption per unit of surface.
 */
namespace Antennas
{
    /// <summary>
    /// Résultat du calcul énergétique
    /// </summary>
    public class LightingResult
    {
        public string ProfileName { get; set; }

        public string Description { get; set; }

        public double DaytimeHours { get; set; }

        public double NightHours { get; set; }

        public double DimmingFactor { get; set; }

        public double EmergencyFactor { get; set; }

        public double MaintenanceFactor { get; set; }

        public double EnergyConsumption { get; set; }

        public double EnergyDensity { get; set; }
    }
}
