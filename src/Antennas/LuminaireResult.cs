namespace Antennas
{
    /// <summary>
    /// One photometric row of ReportWriter: a luminaire and the figures computed for it.
    /// </summary>
    public class LuminaireResult
    {
        public string Fabricant { get; set; }
        public string Reference { get; set; }
        public double FluxLumineux { get; set; }
        public double Puissance { get; set; }
        public double CoefficientUtilisation { get; set; }
        public double CoefficientMaintenance { get; set; }
        public double AidePhotometrique { get; set; }
        public double EclairementMoyen { get; set; }
        public bool Utilise { get; set; }
    }
}
