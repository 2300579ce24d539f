/*
 * Holds a boat's latitude, longitude, course over ground (COG) and speed over ground (SOG) as
 * doubles. Each value starts as NaN until it is set, and every assignment raises a property-change
 * notification through the base class so bound observers can refresh.
 */
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    public class BoatModel : NotifyPropertyChanged
    {
        /// <summary>
        /// NaN marks an unset value, which keeps it distinct from zero, a valid latitude.
        /// </summary>
        double _latitude = double.NaN;
        public double Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                _latitude = value;
                // Notifies on every assignment, even when the new value equals the old one.
                OnPropertyChanged(() => Latitude);
            }
        }

        double _longitude = double.NaN;
        public double Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                _longitude = value;
                OnPropertyChanged(() => Longitude);
            }
        }

        double _cog = double.NaN;
        public double COG
        {
            get
            {
                return _cog;
            }
            set
            {
                _cog = value;
                OnPropertyChanged(() => COG);
            }
        }

        double _sog = double.NaN;
        public double SOG
        {
            get
            {
                return _sog;
            }
            set
            {
                _sog = value;
                OnPropertyChanged(() => SOG);
            }
        }
    }
}
