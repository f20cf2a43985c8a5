/*
 * Runs Program.processParams end to end against a throwaway FTP server. The constructor writes the
 * server files, empties the output folder, starts the server on a free port and waits until it
 * accepts connections; Dispose stops the server and removes its folder. Each test writes
 * config.xml through writeConfig and then checks the return code, the logged messages through
 * assertFails, or the downloaded names and bytes through assertLocalFiles.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace lwftp.tests
{
    /// <summary>
    /// Runs Program.processParams against a config.xml written beside the test assembly and a
    /// pyftpdlib server on a free loopback port; the tests share that config.xml, so they stay in
    /// this one class, which xunit runs one test at a time.
    /// </summary>
    public class programTests : IDisposable
    {
        protected string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        protected string serverDir = Directory.CreateTempSubdirectory().FullName;
        protected string outputDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "out");
        protected Process server;
        protected int port;

        public programTests()
        {
            // Four matching files, oldest first, and a newer one that does not match the mask.
            for (int i = 1; i <= 4; i++)
            {
                // a1 to a4 get days 1 to 4 and sizes of 70000 to 280000 bytes, so a2 to a4 each
                // need more than one 81920-byte read. The newest two are a3 and a4.
                writeServerFile("a" + i + ".zip", i, i * 70000);
            }
            // b.txt is the newest file on the server, so a mask that let it through would change
            // which two files are fetched.
            writeServerFile("b.txt", 9, 10);
            if (Directory.Exists(outputDir))
            {
                Directory.Delete(outputDir, true);
            }
            Directory.CreateDirectory(outputDir);

            // Binding to port 0 makes the system pick a free port, which is released again so the
            // server can bind it.
            TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d {1} -u lwftp -P secret", port, serverDir));
            start.RedirectStandardError = true;
            server = Process.Start(start);
            // Stderr is read and discarded, so the server's log output cannot fill the pipe and
            // stall the server.
            server.ErrorDataReceived += (sender, e) => { };
            server.BeginErrorReadLine();
            // Polls every 100 ms. After 100 failed tries the filter no longer matches, and the
            // SocketException escapes the constructor and fails the test.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        break;
                    }
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(serverDir, true);
        }

        protected void writeServerFile(string name, int day, int size)
        {
            byte[] data = new byte[size];
            // Seeding with the day makes the contents repeatable. The day also sets the
            // modification time, so a higher number means a newer file.
            new Random(day).NextBytes(data);
            File.WriteAllBytes(Path.Combine(serverDir, name), data);
            File.SetLastWriteTimeUtc(Path.Combine(serverDir, name), new DateTime(2026, 1, day));
        }

        protected void writeConfig(bool passive, string password, bool cleanOld, int maxFiles)
        {
            // Booleans are lowercased because XmlSerializer accepts only true or false. numFiles
            // is 2, and the mask matches only the a*.zip files.
            File.WriteAllText(baseDir + "config.xml", string.Format(
                "<lwsettings><cleanOld>{0}</cleanOld><maxFiles>{1}</maxFiles><templates><lwsetting>" +
                "<name>Backup</name><ftpAddr>ftp://127.0.0.1:{2}/</ftpAddr><ftpUsername>lwftp</ftpUsername>" +
                "<ftpPassword>{3}</ftpPassword><fileMask>^a.*\\.zip$</fileMask><ftpPassive>{4}</ftpPassive>" +
                "<numFiles>2</numFiles><outputPath>out</outputPath></lwsetting></templates></lwsettings>",
                cleanOld.ToString().ToLower(), maxFiles, port, password, passive.ToString().ToLower()));
        }

        protected void assertFails(string message, params string[] args)
        {
            EventLog events = new EventLog();
            Assert.Equal(-1, Program.processParams(args, events));
            // Passes if any logged line ends with the message, so any text before the message does
            // not matter.
            Assert.Contains(events, line => line.EndsWith(message));
        }

        protected void assertLocalFiles(params string[] names)
        {
            string[] found = Directory.GetFiles(outputDir);
            // Because the found names are sorted, the expected names must be passed in sorted
            // order.
            Array.Sort(found);
            Assert.Equal(names, Array.ConvertAll(found, Path.GetFileName));
        }

        [Fact]
        public void SettingsFailuresReturnMinusOne()
        {
            writeConfig(true, "secret", false, 1);
            assertFails("Need for only one commandline param!");
            assertFails("Template not found!", "other");
            // The root element is not lwsettings, so the file exists but cannot be deserialized.
            File.WriteAllText(baseDir + "config.xml", "<settings><maxFiles>x</maxFiles></settings>");
            assertFails("Config not loaded!", "Backup");
            File.Delete(baseDir + "config.xml");
            assertFails("Config not found!", "Backup");
        }

        [Fact]
        public void TransferDownloadsNewestMatchingFiles()
        {
            // The template is named Backup; its lookup ignores case.
            writeConfig(true, "secret", false, 1);
            Assert.Equal(0, Program.processParams(new[] { "backup" }, new EventLog()));
            assertLocalFiles("a3.zip", "a4.zip");
            foreach (string name in new[] { "a3.zip", "a4.zip" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(serverDir, name)), File.ReadAllBytes(Path.Combine(outputDir, name)));
            }

            Directory.Delete(outputDir, true);
            Directory.CreateDirectory(outputDir);
            // Repeats the same run with passive mode off.
            writeConfig(false, "secret", false, 1);
            Assert.Equal(0, Program.processParams(new[] { "Backup" }, new EventLog()));
            assertLocalFiles("a3.zip", "a4.zip");

            // A failed transfer runs no cleanup, even with cleanOld and maxFiles 0.
            writeConfig(true, "wrong", true, 0);
            // The wrong password makes the server reject the login.
            assertFails("Error while file transfer!", "Backup");
            assertLocalFiles("a3.zip", "a4.zip");
        }

        [Fact]
        public void CleanupKeepsNewestMatchingFiles()
        {
            // Older local copies of files that this transfer does not fetch.
            File.WriteAllText(Path.Combine(outputDir, "a1.zip"), "");
            // The pauses keep the timestamps of a1.zip, a2.zip and the later downloads apart, so
            // their age order is fixed.
            Thread.Sleep(50);
            File.WriteAllText(Path.Combine(outputDir, "a2.zip"), "");
            File.WriteAllText(Path.Combine(outputDir, "keep.txt"), "");
            Thread.Sleep(50);
            writeConfig(true, "secret", true, 3);
            Assert.Equal(0, Program.processParams(new[] { "Backup" }, new EventLog()));
            // With maxFiles 3, the oldest matching file, a1.zip, is removed. keep.txt does not
            // match the mask and stays.
            assertLocalFiles("a2.zip", "a3.zip", "a4.zip", "keep.txt");
        }
    }
}
