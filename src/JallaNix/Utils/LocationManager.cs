/*
 * Reads four appSettings values into read-only properties when load() is called. Before that call
 * the properties are null, and a key missing from the configuration also leaves its property null.
 */
using System.Configuration;

namespace JallaNix.Utils
{
    public class LocationManager
    {
        public string ConnectionString { get; private set; }
        public string ConnectionStringLaundryOS { get; private set; }
        public string URL { get; private set; }
        public string URLControlador { get; private set; }

        public void load()
        {
            ConnectionString = ConfigurationManager.AppSettings["connectionString"];
            ConnectionStringLaundryOS = ConfigurationManager.AppSettings["connectionStringLaundryOS"];
            URL = ConfigurationManager.AppSettings["URL"];
            URLControlador = ConfigurationManager.AppSettings["URLControlador"];
        }
    }
}
