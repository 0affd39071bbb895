/*
 * Collects file paths from two configured lists of folders and can pair the two result sets.
 * ScanFiles reads settings from the FolderSettings singleton. It searches each Headers folder tree
 * into the primary list, then each Footers folder tree into the secondary list, each with its own
 * localized pattern. It reports progress once per configured folder and finally writes the counts
 * back to the same singleton. Listeners should be attached before ScanFiles runs. The two Has…
 * methods are separate single-file checks that return false instead of throwing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Analysis;
using App.Folders;

namespace Antennas
{
    public class FileScanner
    {
        /// <summary>
        /// Multicast delegate that stays null until a listener is added, which is why
        /// OnProgressChanged uses a null-conditional call.
        /// </summary>
        private Action<int, int, string> progressChanged; // Progress: current, total, currentItem

        public void AddProgressListener(Action<int, int, string> listener)
        {
            progressChanged += listener;
        }

        public void RemoveProgressListener(Action<int, int, string> listener)
        {
            progressChanged -= listener;
        }

        public ScanResult ScanFiles()
        {
            ProjectData settings = FolderSettings.GetInstance().GetSettings();
            var result = new ScanResult();
            
            result.ScanTime(System.DateTime.Now.ToString(Localization.Strings.eE()));

            // Progress counts configured folders, not files: 2 header and 3 footer folders give a
            // total of 5, and current runs from 1 to 5 across both loops.
            var total = settings.Report.Headers.Count + settings.Report.Footers.Count;
            var current = 0;

            foreach (var directory in settings.Report.Headers)
            {
                current++;
                // Progress is reported before the existence check, so a missing folder still
                // advances the count but adds no files.
                OnProgressChanged(current, total, Localization.Strings.ey() + directory);

                if (System.IO.Directory.Exists(directory))
                {
                    var primaryFiles = FindPrimaryFiles(directory);
                    result.PrimaryFiles().AddRange(primaryFiles);
                }
            }

            foreach (var directory in settings.Report.Footers)
            {
                current++;
                OnProgressChanged(current, total, Localization.Strings.eZ() + directory);

                if (System.IO.Directory.Exists(directory))
                {
                    var secondaryFiles = FindSecondaryFiles(directory);
                    result.SecondaryFiles().AddRange(secondaryFiles);
                }
            }

            result.TotalFiles(result.PrimaryFiles().Count + result.SecondaryFiles().Count);

            if (settings.Dimensions.MatchFiles)
            {
                // Matching runs only when it is enabled and after both lists are complete.
                result.Matches(RoomMatcher.MatchFiles(result.PrimaryFiles(), result.SecondaryFiles()));
            }

            // The counts are written back to the settings singleton after every scan.
            FolderSettings.GetInstance().SetParameters(result.PrimaryFiles().Count, result.SecondaryFiles().Count, result.Matches().Count);

            return result;
        }

        private List<string> FindPrimaryFiles(string directory)
        {
            var files = new List<string>();
            AddFiles(directory, Localization.Strings.ez(), files);
            return files;
        }

        private List<string> FindSecondaryFiles(string directory)
        {
            var files = new List<string>();
            AddFiles(directory, Localization.Strings.FA(), files);
            return files;
        }

        /// <summary>
        /// Searches the folder and then each subfolder on its own, so a folder that cannot be read
        /// loses only its own files; its error is logged.
        /// </summary>
        private static void AddFiles(string directory, string pattern, List<string> files)
        {
            try
            {
                // This folder's files are added before its subfolders are listed, so if listing
                // subfolders throws, these files stay and the subfolders are skipped.
                files.AddRange(System.IO.Directory.GetFiles(directory, pattern));
                foreach (string subdirectory in System.IO.Directory.GetDirectories(directory))
                {
                    AddFiles(subdirectory, pattern, files);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Warning(nameof(FileScanner), directory + ": " + ex.Message);
            }
        }

        private void OnProgressChanged(int current, int total, string currentItem)
        {
            progressChanged?.Invoke(current, total, currentItem);
        }

        public bool HasMatchingHeader(string filePath)
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                    return false;

                // ReadLines is lazy, so Take(10) stops after at most ten lines even on a large
                // file.
                var lines = System.IO.File.ReadLines(filePath).Take(10).ToList();
                // Leading whitespace is trimmed and the prefix test ignores case; any I/O error
                // falls through to the catch and gives false.
                return lines.Any(line => line.Trim().StartsWith(Localization.Strings.On(), StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }

        public bool HasExpectedExtension(string filePath)
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                    return false;

                // GetExtension includes the dot, and == is ordinal and case-sensitive after
                // ToLower, so a match needs the localized string in lower case with its dot.
                return System.IO.Path.GetExtension(filePath).ToLower() == Localization.Strings.Fa();
            }
            catch
            {
                return false;
            }
        }
    }
}
