/*
 * Collects the files in the template's output folder whose names match the template's mask. It
 * sorts them by creation time, oldest first, and deletes the oldest until at most parent.maxFiles
 * remain. It returns 0, or -1 at the first delete that fails.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace lwftp
{
    class fileCleaner
    {
        protected lwsetting template;
        protected EventLog events;
        protected fileitems files = new fileitems();
        public fileCleaner(lwsetting withTemplate, EventLog withEvents)
        {
            events = withEvents;
            template = withTemplate;
        }

        public int Process()
        {
            // outputPath is resolved under the executable's directory; trailing backslashes are
            // trimmed and the parts are joined with the platform's separator.
            foreach (string filePath in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + Path.DirectorySeparatorChar + template.outputPath.TrimEnd('\\') + Path.DirectorySeparatorChar))
            {
                // fileMask is used as a regular expression, not a wildcard. IsMatch succeeds on a
                // match anywhere in the name unless the pattern is anchored.
                if (Regex.IsMatch(Path.GetFileName(filePath), template.fileMask))
                {
                    fileitem item = new fileitem();
                    item.filename = Path.GetFileName(filePath);
                    item.path = filePath;
                    item.timestamp = File.GetCreationTime(filePath);
                    files.Add(item);
                }
            }
            // Sort uses fileitem.CompareTo, so index 0 holds the oldest creation time.
            files.Sort();
            if(files.Count > template.parent.maxFiles)
            {
                // Example: with 7 matching files and maxFiles 5, this deletes indices 0 and 1.
                for (int i = 0; i != files.Count - template.parent.maxFiles; i++)
                {
                    try
                    {
                        File.Delete(files[i].path);
                    }
                    catch (Exception ex)
                    {
                        // This calls Add directly, so the line has no timestamp prefix. Files
                        // deleted before the failure stay deleted.
                        events.Add(string.Format("Error on file delete {0}", ex.Message));
                        return -1;
                    }
                }
            }
            return 0;
        }
    }
}
