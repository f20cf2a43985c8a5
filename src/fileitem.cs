/*
 * A file record that orders by timestamp, plus named list types for file and FTP entries.
 */
using System;
using System.Collections.Generic;

namespace lwftp
{
    public class fileitem : IComparable<fileitem>
    {
        public string filename { get; set; }
        public string path { get; set; }
        public int size { get; set; }
        public DateTime timestamp { get; set; }
        /// <summary>
        /// Orders ascending by timestamp only; name, path and size play no part.
        /// </summary>
        public int CompareTo(fileitem other)
        {
            return Comparer<DateTime>.Default.Compare(this.timestamp, other.timestamp);
        }
    }

    public class ftpitem : fileitem
    {

    }

    public class ftpitems : List<ftpitem>
    {

    }

    public class fileitems : List<fileitem>
    {

    }

}
