/*
 * Loads config.xml from the executable's directory and expects exactly one argument, the name of a
 * template. It runs that template's transfer and, if the config enables it, a cleanup. Each
 * failure is logged and gives -1. On success Main prints only "Ready!". On failure it clears the
 * console and prints the whole log.
 */
using System;
using System.IO;

namespace lwftp
{
    class Program
    {
        /// <summary>
        /// The checks run in order, and the first failure logs its reason and returns -1. On
        /// success this returns the cleaner's result, or 0 when cleanup is off.
        /// </summary>
        public static int processParams(string[] args, EventLog events)
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "config.xml"))
            {
                lwsettings settings = lwsettings.fromFile(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                if (settings != null)
                {
                    if (args.Length == 1)
                    {

                        // Matching is case-insensitive and returns the first template with that
                        // name.
                        lwsetting selectedTemplate = settings.templates.Find(args[0]);
                        if (selectedTemplate != null)
                        {
                            fileTransfer transfer = new fileTransfer(selectedTemplate, events);
                            // Cleanup runs only after the transfer returns 0, so a failed transfer
                            // never deletes local files.
                            if (transfer.Process() == 0)
                            {
                                // cleanOld is one flag for the whole config, not a per-template
                                // setting.
                                if (settings.cleanOld)
                                {
                                    fileCleaner cleaner = new fileCleaner(selectedTemplate, events);
                                    return cleaner.Process();
                                }
                                return 0;
                            }
                            else
                            {
                                events.addEvent("Error while file transfer!");
                                return -1;
                            }
                        }
                        else
                        {
                            events.addEvent("Template not found!");
                            return -1;
                        }
                    }
                    else
                    {
                        events.addEvent("Need for only one commandline param!");
                        return -1;
                    }
                }
                else
                {
                    events.addEvent("Config not loaded!");
                    return -1;
                }
            }
            else
            {
                events.addEvent("Config not found!");
                return -1;
            }
        }
        static int Main(string[] args)
        {
            EventLog events = new EventLog();
            if (processParams(args, events) == 0)
            {
                Console.WriteLine(Environment.NewLine + @"Ready!");
                return 0;
            }
            else
            {
                // Clearing first removes any progress output. The log that follows starts with its
                // "Started" entry.
                Console.Clear();
                foreach (string line in events)
                {
                    Console.WriteLine(line);
                }
                return -1;
            }
        }
    }
}
