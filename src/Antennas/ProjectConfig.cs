using System.Collections.Generic;

namespace Antennas
{
    /// <summary>
    /// The nested settings are created eagerly, so a new project never has null Report, Dimensions
    /// or Output.
    /// </summary>
    public class ProjectData
    {
        public string ProjectName { get; set; } = Localization.Strings.dP();
        public ReportOptions Report { get; set; } = new ReportOptions();
        public RoomDimensions Dimensions { get; set; } = new RoomDimensions();
        public OutputSettings Output { get; set; } = new OutputSettings();
    }

    public class ReportOptions
    {
        /// <summary>
        /// Headers and Footers start empty, not null.
        /// </summary>
        public List<string> Headers { get; set; } = new List<string>();
        public List<string> Footers { get; set; } = new List<string>();
        public string Caption { get; set; } = Localization.Strings.p();
    }

    public class RoomDimensions
    {
        /// <summary>
        /// Whether a scan pairs the files of the two folder lists.
        /// </summary>
        public bool MatchFiles { get; set; }
    }

    /// <summary>
    /// Figures of the last scan, written by FolderSettings.SetParameters.
    /// </summary>
    public class OutputSettings
    {
        public int MemberType { get; set; }
        public int RemainingDownloads { get; set; }
        public int RemainingConversions { get; set; }
        public string Timestamp { get; set; }
    }
}
