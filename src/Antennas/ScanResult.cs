using System.Collections.Generic;

namespace Antennas
{
    /// <summary>
    /// What FileScanner.ScanFiles found: the files of both folder lists and their pairs.
    /// </summary>
    public class ScanResult
    {
        public string ScanTime() { return this.scanTime; }
        public void ScanTime(string value) { this.scanTime = value; }

        public List<string> PrimaryFiles() { return this.primaryFiles; }
        public void PrimaryFiles(List<string> value) { this.primaryFiles = value; }

        public List<string> SecondaryFiles() { return this.secondaryFiles; }
        public void SecondaryFiles(List<string> value) { this.secondaryFiles = value; }

        public int TotalFiles() { return this.totalFiles; }
        public void TotalFiles(int value) { this.totalFiles = value; }

        public Dictionary<string, string> Matches() { return this.matches; }
        public void Matches(Dictionary<string, string> value) { this.matches = value; }

        private string scanTime;
        private List<string> primaryFiles = new List<string>();
        private List<string> secondaryFiles = new List<string>();
        private int totalFiles;
        private Dictionary<string, string> matches = new Dictionary<string, string>();
    }
}
