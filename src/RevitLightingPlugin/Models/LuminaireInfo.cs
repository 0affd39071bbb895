namespace RevitLightingPlugin.Models
{
    /// <summary>
    /// One luminaire of the catalogue (stored as JSON by LuminaireRepository) or of a room.
    /// </summary>
    public class LuminaireInfo
    {
        public int Id { get; set; }
        public string Fabricant { get; set; }
        public string Nom { get; set; }
        public string Reference { get; set; }
        public int FluxLumineux { get; set; }
        public int Puissance { get; set; }
        public int Efficacite { get; set; }
        public int TemperatureCouleur { get; set; }
        public string CheminFamilleRevit { get; set; }
        public string CheminFichierIES { get; set; }
        public string TypeLuminaire { get; set; }
        public string CategorieUsage { get; set; }
        public string IndiceProtection { get; set; }

        public bool HasIESFile
        {
            get { return !string.IsNullOrEmpty(CheminFichierIES); }
        }
    }
}
