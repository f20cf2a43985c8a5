/*
 * Downloads the newest files of one template from an FTP folder. Process lists the folder and
 * keeps the entries whose names match the template's mask. It asks the server for each entry's
 * modification time, sorts the list, and fetches the last numFiles entries into a folder under the
 * application directory, showing progress through Display. Every request goes through
 * createRequest, so each one carries the template's credentials and passive setting. Any exception
 * is logged to the event log, and Process then returns -1 instead of 0.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace lwftp
{
    class fileTransfer
    {
        protected lwsetting template;
        protected EventLog events;
        /// <summary>
        /// Process fills this list with every matching listing entry, and nothing here clears it.
        /// </summary>
        protected ftpitems files = new ftpitems();
        public fileTransfer(lwsetting withTemplate, EventLog withEvents)
        {
            events = withEvents;
            template = withTemplate;
        }

        /// <summary>
        /// Creates a request to the given URI with the template's credentials and passive mode.
        /// </summary>
        protected FtpWebRequest createRequest(string uri, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Credentials = new NetworkCredential(template.ftpUsername, template.ftpPassword);
            request.UsePassive = template.ftpPassive;
            return request;
        }

        /// <summary>
        /// Downloads the numFiles newest files matching fileMask in the ftpAddr folder into
        /// outputPath, oldest of them first, so local creation order follows the server's.
        /// </summary>
        public int Process()
        {
            try
            {
                // Forces exactly one trailing slash, so the listing URI names a directory and
                // escaped file names can be appended to it.
                string folder = template.ftpAddr.TrimEnd('/') + '/';
                using (FtpWebResponse response = (FtpWebResponse)createRequest(folder, WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // Unix-style listing: the size is the 5th field, the name is the rest after
                    // the 8th.
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // With a limit of 9 pieces, the last piece keeps the rest of the line, so
                        // names containing spaces stay whole. Shorter lines, such as a total line,
                        // fail the length check.
                        string[] fields = line.Split(new char[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                        if (fields.Length == 9 && Regex.IsMatch(fields[8], template.fileMask))
                        {
                            ftpitem item = new ftpitem();
                            item.filename = fields[8];
                            // Escaping keeps names with spaces or characters like # usable as a
                            // request URI.
                            item.path = folder + Uri.EscapeDataString(fields[8]);
                            // A size that does not fit in an int makes Parse throw, which ends the
                            // run with -1.
                            item.size = int.Parse(fields[4]);
                            files.Add(item);
                        }
                    }
                }
                foreach (ftpitem item in files)
                {
                    using (FtpWebResponse response = (FtpWebResponse)createRequest(item.path, WebRequestMethods.Ftp.GetDateTimestamp).GetResponse())
                    {
                        item.timestamp = response.LastModified;
                    }
                }
                files.Sort();
                string outputPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + Path.DirectorySeparatorChar + template.outputPath.TrimEnd('\\') + Path.DirectorySeparatorChar;
                // Skips all but the last numFiles entries. With 4 matches and numFiles 2, first is
                // 2, so indexes 2 and 3 are fetched and shown as 1/2 and 2/2. With fewer matches
                // than numFiles, first stays 0.
                int first = Math.Max(0, files.Count - template.numFiles);
                for (int i = first; i < files.Count; i++)
                {
                    Display display = new Display(new string[] { template.name, string.Format("{0} ({1}/{2})", files[i].filename, i - first + 1, files.Count - first) });
                    using (FtpWebResponse response = (FtpWebResponse)createRequest(files[i].path, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = File.Create(outputPath + files[i].filename))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        // An empty file starts at 100, because no read will report progress for
                        // it.
                        display.RenderConsoleProgress(files[i].size > 0 ? 0 : 100);
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            // done is a long, so done * 100 does not overflow for large files. For
                            // example, 81920 of 280000 bytes gives 29.
                            display.RenderConsoleProgress((int)(done * 100 / files[i].size));
                        }
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                events.addEvent(ex.Message);
                return -1;
            }
        }
    }
}
