namespace Antennas
{
    /// <summary>
    /// Réglages d'affichage de l'analyse d'éclairement : mode de couleur et affichage des valeurs.
    /// </summary>
    public class AnalysisSettings
    {
        /// <summary>
        /// Shared instance with mutable properties, so a change made through it is seen by every
        /// caller using Default.
        /// </summary>
        public static readonly AnalysisSettings Default = new AnalysisSettings();

        /// <summary>
        /// Default mode dA shows the legend, because only dB hides it.
        /// </summary>
        private ColorMode _mode = ColorMode.dA;

        private bool _showValues = true;

        public ColorMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public bool ShowValues
        {
            get { return _showValues; }
            set { _showValues = value; }
        }
    }

    /// <summary>
    /// Colour schemes of the analysis display, in the order of the results window's choices; dB
    /// shows no legend.
    /// </summary>
    public enum ColorMode
    {
        Dz,
        dA,
        da,
        dB
    }
}
