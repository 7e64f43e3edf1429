/*
 * Holds the client application class and two settings records stored as XML files beside the
 * executable: Network.xml for the database location and the restore and repair flags, and
 * Client.xml for a software ID. Load returns a default instance when the file is absent, so a
 * first run sees LocalDatabase true and every other field at its default. Saving always rewrites
 * the whole file.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevExpress.ExpressApp.Win;

namespace QuabeRa.Builder.Client
{
    public class QuabeRaBuilderClient : WinApplication
    {
        public IDbConnection Connection { get; set; }
    }

    public class ClientConfiguration
    {
        public int SoftwareID;

        public static ClientConfiguration GetLocalConfigFile()
        {
            return (ClientConfiguration)NetworkConfiguration.Load(typeof(ClientConfiguration), "Client.xml");
        }
    }

    public class NetworkConfiguration
    {
        /// <summary>
        /// The initializer also applies when Network.xml lacks this element, because XmlSerializer
        /// constructs the object before filling in the elements it finds.
        /// </summary>
        public bool LocalDatabase = true;
        public string DatabaseLocation;
        public bool RestoreDatabase;
        public bool RepairDatabase;

        public static NetworkConfiguration GetLocalConfigFile()
        {
            return (NetworkConfiguration)Load(typeof(NetworkConfiguration), "Network.xml");
        }

        public static void SaveLocalConfigFile(NetworkConfiguration network)
        {
            using (FileStream stream = File.Create(Path.Combine(Application.StartupPath, "Network.xml")))
                new XmlSerializer(typeof(NetworkConfiguration)).Serialize(stream, network);
        }

        /// <summary>
        /// A missing file gives a fresh instance from the parameterless constructor; a file that
        /// exists but does not deserialize makes XmlSerializer throw.
        /// </summary>
        internal static object Load(Type type, string name)
        {
            string path = Path.Combine(Application.StartupPath, name);
            if (!File.Exists(path))
                return Activator.CreateInstance(type);
            using (FileStream stream = File.OpenRead(path))
                return new XmlSerializer(type).Deserialize(stream);
        }
    }
}
