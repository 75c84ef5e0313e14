/*
 * Creates one LocationManager and calls its load method when a Process is constructed, then
 * exposes that same instance through a getter-only property.
 */
using JallaNix.Utils;

namespace JallaNix.Processes { 
    public class Process
    {
        LocationManager locationManager;

        public LocationManager LocationManager
        {
            get { return locationManager; }
        }

        public Process()
        {
            locationManager = new LocationManager();
            locationManager.load();
        }
    }
}
