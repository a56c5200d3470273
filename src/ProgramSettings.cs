/*
 * Reads and writes the user's pad mappings and display flag as XML through XmlSerializer. Loading
 * never fails to return settings: on any error it writes defaults back to disk and returns those
 * instead.
 */
using System.IO;
using System.Xml.Serialization;

namespace CaldeMex
{
    public class ProgramSettings
    {
        /// <summary>
        /// Relative path, so the file is read and written in the process's current working
        /// directory.
        /// </summary>
        private static string SETTINGS_LOC = "settings.xml";
        public int[][] player1PadMapping { get; set; }
        public bool isPlayer1Mapped { get; set; }
        public int[][] player2PadMapping { get; set; }
        public bool isPlayer2Mapped { get; set; }
        public bool showButtonNumbers { get; set; }

        public ProgramSettings()
        {
            isPlayer1Mapped = false;
            isPlayer2Mapped = false;
            // Both players start with the same shared static all-zero array.
            player1PadMapping = PlayerDataPair.defaultPadMappingNone;
            player2PadMapping = PlayerDataPair.defaultPadMappingNone;
            showButtonNumbers = false;
        }
        public static ProgramSettings LoadSettings()
        {
            TextReader reader = null;
            try
            {
                var serializer = new XmlSerializer(typeof(ProgramSettings));
                reader = new StreamReader(SETTINGS_LOC);
                return (ProgramSettings)serializer.Deserialize(reader);
            }
            catch
            {
                //If there is an issue loading our settings, lets just save some defaults to fix it later
                var output = new ProgramSettings();
                // The broken file is still open for reading, and must be closed before it is
                // written.
                if (reader != null)
                    reader.Close();
                // Overwrites the unreadable file with defaults; if this write fails, its exception
                // leaves LoadSettings.
                output.SaveSettings();
                return output;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
        public void SaveSettings()
        {
            TextWriter writer = null;
            try
            {
                var serializer = new XmlSerializer(typeof(ProgramSettings));
                // StreamWriter truncates any existing file, so a failed serialize can leave it
                // partly written.
                writer = new StreamWriter(SETTINGS_LOC);
                serializer.Serialize(writer, this);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }

        }
        
    }
}
