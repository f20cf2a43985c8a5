using System;
using System.IO;
using System.Xml.Serialization;

namespace lwftp
{
    /// <summary>
    /// The global settings and the transfer templates, deserialized from config.xml.
    /// </summary>
    public class lwsettings
    {
        public templateList templates { get; set; }
        public bool cleanOld { get; set; }
        public int maxFiles { get; set; }

        /// <summary>
        /// Defaults used for fields missing from the XML: no templates, no cleanup, one file kept.
        /// </summary>
        public lwsettings()
        {
            this.templates = new templateList();
            this.cleanOld = false;
            this.maxFiles = 1;
        }

        /// <summary>
        /// Loads the settings and points each template's parent at them; returns null when the
        /// file can't be read or parsed.
        /// </summary>
        public static lwsettings fromFile(string fileName)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    lwsettings settings = (lwsettings)new XmlSerializer(typeof(lwsettings)).Deserialize(stream);
                    foreach (lwsetting item in settings.templates)
                    {
                        item.parent = settings;
                    }
                    return settings;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
