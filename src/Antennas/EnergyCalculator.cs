using System;

namespace Antennas
{
    /// <summary>
    /// Calculateur de la consommation énergétique de l'éclairage
    /// </summary>
    public static class EnergyCalculator
    {
        /// <summary>
        /// Retourne le profil de puissance selon la classe
        /// </summary>
        private static PowerProfile GetPowerProfile(PowerClass powerClass)
        {
            // Any class not listed here falls to the default profile. It is the only profile with
            // a nonzero MinDimming (0.2).
            switch (powerClass)
            {
                case PowerClass.Indice2:
                    return new PowerProfile(Localization.Strings.Ek(), 3000d, 2000d, 0d);
                case PowerClass.Indice3:
                    return new PowerProfile(Localization.Strings.Eo(), 2500d, 1500d, 0d);
                case PowerClass.Indice3_5:
                    return new PowerProfile(Localization.Strings.EX(), 3000d, 2000d, 0d);
                default:
                    return new PowerProfile(Localization.Strings.Ex(), 2250d, 250d, 0.2);
            }
        }

        public static string GetTypeLabel(ControlKind control)
        {
            switch (control)
            {
                case ControlKind.PlateeLongue:
                    return "Réflectoire";
                case ControlKind.PlateeCarree:
                    return "Diffuseur";
                default:
                    return "Projecteur";
            }
        }

        private static double GetControlFactor(ControlKind control)
        {
            switch (control)
            {
                case ControlKind.PlateeLongue:
                    return 0.9;
                case ControlKind.PlateeCarree:
                    return 0.8;
                default:
                    return 1d;
            }
        }

        /// <summary>
        /// This is a piecewise curve that joins at its breakpoints. It gives 1 at dimming 0, factor
        /// at 0.2, factor-0.7 at 0.9, and 0 at 1. The profiles above only pass 0 or 0.2.
        /// </summary>
        private static double GetDimmingCurve(double factor, double dimming)
        {
            if (dimming < 0.2)
                return 1d - (1d - factor) * dimming / 0.2;
            if (dimming < 0.9)
                return factor + 0.2 - dimming;
            return (7d - 10d * factor) * (dimming - 1d);
        }

        /// <summary>
        /// Calcule la consommation et la densité énergétique
        /// </summary>
        public static LightingResult Calculate(
            double totalPower,
            double surface,
            LightingCalculator settings)
        {
            // A null settings counts as stage 0, and negative stages are clamped to 0 before the cast
            // to PowerClass.
            int stage = Math.Max(0, settings?.Stage ?? 0);
            ControlKind control = settings?.Control ?? ControlKind.Standard;
            PowerProfile profile = GetPowerProfile((PowerClass)stage);
            double dimmingFactor = GetDimmingCurve(GetControlFactor(control), profile.MinDimming);
            double effectiveFactor = settings?.EffectiveFactor() ?? 0.8;
            // With emergency on, the factor is the average of 1 and the effective factor. The
            // default 0.8 gives 0.9.
            double emergencyFactor = settings?.HasEmergency == true ? (1.0 + effectiveFactor) / 2.0 : 1.0;
            // Both hour figures are scaled by the same dimming factor. Example: default profile with
            // the default control factor 1 gives a curve of 1+0.2-0.2 = 1. Then 1000 W gives
            // 1000*(2250+250)/1000 = 2500, or 2250 with emergency at 0.9.
            double consumption = totalPower * emergencyFactor * (profile.DaytimeHours * dimmingFactor + profile.NightHours * dimmingFactor) / 1000;

            return new LightingResult
            {
                ProfileName = profile.Name,
                Description = GetTypeLabel(control) + (settings?.HasEmergency == true ? " + état initial" : string.Empty),
                DaytimeHours = profile.DaytimeHours,
                NightHours = profile.NightHours,
                DimmingFactor = dimmingFactor,
                EmergencyFactor = emergencyFactor,
                MaintenanceFactor = 1.0,
                EnergyConsumption = consumption,
                EnergyDensity = surface > 0 ? consumption / surface : 0
            };
        }

        private struct PowerProfile
        {
            public string Name;
            public double DaytimeHours;
            public double NightHours;
            public double MinDimming;

            public PowerProfile(string name, double daytimeHours, double nightHours, double minDimming)
            {
                Name = name;
                DaytimeHours = daytimeHours;
                NightHours = nightHours;
                MinDimming = minDimming;
            }
        }
    }

    /// <summary>
    /// Power classes with a profile of their own; stages 0 and 1 take the default profile.
    /// </summary>
    public enum PowerClass
    {
        Indice2 = 2,
        Indice3 = 3,
        Indice3_5 = 4
    }
}
