/*
 * Base for logs kept as a text file of timestamped lines in the client application data folder,
 * cached in memory. Add loads the file on first use, appends a line, rewrites the whole file and
 * returns the stamped line.
 */
namespace BackupAgent.Logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Utils.System;

    public abstract class LinesFile
    {
        private readonly object linesLock = new object();

        private readonly string fileName;

        private List<string> lines;

        protected LinesFile(string fileName)
        {
            this.fileName = fileName;
        }

        private string FilePath
        {
            get { return Path.Combine(Win32.GetClientApplicationData(), fileName); }
        }

        public void Load()
        {
            lock (linesLock)
            {
                lines = File.Exists(FilePath) ? new List<string>(File.ReadAllLines(FilePath)) : new List<string>();
            }
        }

        protected string Add(string line)
        {
            lock (linesLock)
            {
                if (lines == null)
                {
                    // Load takes the same lock again, which a Monitor allows on the owning thread.
                    Load();
                }

                lines.Add(DateTime.Now + " " + line);
                File.WriteAllLines(FilePath, lines);
                return lines[lines.Count - 1];
            }
        }
    }
}
