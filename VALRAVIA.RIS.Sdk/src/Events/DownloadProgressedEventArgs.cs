using System;

namespace VALRAVIA.RIS.Sdk.Events
{
    /// <summary>
    /// Encapsulates the arguments used by <see cref="IManagement.DownloadProgressed" />.
    /// </summary>
    public class DownloadProgressedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="filename">Filename of the file being transfered.</param>
        /// <param name="progressionPercentage">Current percentage going to transfer of the file.</param>
        public DownloadProgressedEventArgs(string filename, int progressionPercentage)
        {
            // The value is stored exactly as given. No range check keeps it within 0 to 100.
            Filename = filename;
            ProgressionPercentage = progressionPercentage;
        }

        /// <summary>
        /// Filename of the file being transfered.
        /// </summary>
        public string Filename { get; }

        /// <summary>
        /// Current percentage going to transfer of the file.
        /// </summary>
        public int ProgressionPercentage { get; }
    }
}
