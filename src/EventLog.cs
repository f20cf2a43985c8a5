/*
 * Collects log lines in a list. Construction adds a start entry, and addEvent prefixes each line
 * with the current local time.
 */
using System;
using System.Collections.Generic;

namespace lwftp
{
    public class EventLog : List<string>
    {
        public EventLog()
        {
            Add(string.Format("Started {0}", DateTime.Now));
        }

        public void addEvent(string line)
        {
            Add(string.Format("{0}: {1}", DateTime.Now, line));
        }
    }
}
