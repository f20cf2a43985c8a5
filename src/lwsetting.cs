/*
 * One transfer template holds FTP connection details, a file mask, a count and an output path. It
 * keeps a back link to its parent settings, and templateList looks templates up by name.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace lwftp
{
    public class lwsetting
    {
        public string name { get; set; }
        public string ftpAddr { get; set; }
        public string ftpUsername { get; set; }
        public string ftpPassword { get; set; }
        public string fileMask { get; set; }
        public bool ftpPassive { get; set; }
        public int numFiles { get; set; }
        public string outputPath { get; set; }
        /// <summary>
        /// The XML serializer skips this property, so loading never sets it. fileCleaner reads
        /// parent.maxFiles, so it must be assigned after loading.
        /// </summary>
        [XmlIgnore]
        public lwsettings parent { get; set; }

        /// <summary>
        /// XmlSerializer runs this constructor first, so these defaults remain for any element
        /// missing from the XML. The default outputPath is trimmed away by fileCleaner, which then
        /// uses the executable's directory itself.
        /// </summary>
        public lwsetting()
        {
            this.name = "";
            this.ftpAddr = "";
            this.ftpUsername = "";
            this.ftpPassword = "";
            this.fileMask = "";
            this.ftpPassive = true;
            this.numFiles = 1;
            this.outputPath = @"\";
            this.parent = null;
        }
    }


    public class templateList : List<lwsetting>
    {
        /// <summary>
        /// Linear scan with a case-insensitive comparison. With duplicate names the first one wins,
        /// and null is returned when nothing matches.
        /// </summary>
        public lwsetting Find(string name)
        {
            foreach (lwsetting item in this)
            {
                if (item.name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
