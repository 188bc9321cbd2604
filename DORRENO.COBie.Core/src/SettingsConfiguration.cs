using System;
using System.IO;
using System.Xml;

namespace DORRENO.COBie.Core
{
    /// <summary>
    /// A COBie settings file (the XML the settings export writes) as listed in Wnd_Open.
    /// </summary>
    public class SettingsConfiguration
    {
        public string FilePath { get; }

        /// <summary>
        /// The Title of the file's COBieData header, else the file name.
        /// </summary>
        public string Title { get; }

        public SettingsConfiguration(string filePath)
        {
            FilePath = filePath;
            // The file name is the fallback title when the header has no Title or cannot be read.
            Title = Path.GetFileNameWithoutExtension(filePath);
            try
            {
                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    // Only the root element is read, so large files are not parsed in full to list
                    // them.
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.Name == "COBieData" && !string.IsNullOrEmpty(reader.GetAttribute("Title")))
                    {
                        Title = reader.GetAttribute("Title");
                    }
                }
            }
            catch (Exception ex)
            {
                // A file that is missing or not valid XML is still listed under its file name. The
                // error is only logged.
                SharedData.Log.AddLine($"Exception reading settings file header {filePath}: {ex}", true);
            }
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
