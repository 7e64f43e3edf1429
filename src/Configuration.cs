using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace QuabeRa.Builder.Client
{
    public class ClientConfiguration
    {
        public int SoftwareID { get; set; }

        public static ClientConfiguration GetLocalConfigFile()
        {
            return ConfigurationFile.Load<ClientConfiguration>("Client.xml");
        }
    }

    public class NetworkConfiguration
    {
        public NetworkConfiguration()
        {
            LocalDatabase = true;
        }

        public bool LocalDatabase { get; set; }
        public string DatabaseLocation { get; set; }
        public bool RestoreDatabase { get; set; }
        public bool RepairDatabase { get; set; }

        public static NetworkConfiguration GetLocalConfigFile()
        {
            return ConfigurationFile.Load<NetworkConfiguration>("Network.xml");
        }

        public static void SaveLocalConfigFile(NetworkConfiguration network)
        {
            using (FileStream stream = File.Create(Path.Combine(Application.StartupPath, "Network.xml")))
                new XmlSerializer(typeof(NetworkConfiguration)).Serialize(stream, network);
        }
    }

    static class ConfigurationFile
    {
        public static T Load<T>(string name) where T : new()
        {
            string path = Path.Combine(Application.StartupPath, name);
            if (!File.Exists(path))
                return new T();
            using (FileStream stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
