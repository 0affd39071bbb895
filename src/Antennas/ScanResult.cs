/*
 * Collects what a scan found. The two file lists are fixed instances with getters only, so callers
 * fill them through the returned lists. TotalFiles is set separately rather than counted from
 * them, and Matches starts as an empty dictionary that can be replaced.
 */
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

        public List<string> SecondaryFiles() { return this.secondaryFiles; }

        /// <summary>
        /// Not computed from the two list counts; it stays 0 until set.
        /// </summary>
        public int TotalFiles() { return this.totalFiles; }
        public void TotalFiles(int value) { this.totalFiles = value; }

        public Dictionary<string, string> Matches() { return this.matches; }
        public void Matches(Dictionary<string, string> value) { this.matches = value; }

        private string scanTime;
        private readonly List<string> primaryFiles = new List<string>();
        private readonly List<string> secondaryFiles = new List<string>();
        private int totalFiles;
        private Dictionary<string, string> matches = new Dictionary<string, string>();
    }
}
