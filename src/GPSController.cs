using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALRILIO
{
    /// <summary>
    /// The location tracker: at a fixed interval it reads the position, keeps it in App.IPos and
    /// App.IPlaceMark and saves a track for the tracks sync; a failure goes to App.Pos_err.
    /// </summary>
    public class GPSController
    {
        public static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

        public void Start()
        {
            GetLocation();
            Device.StartTimer(Interval, () =>
            {
                GetLocation();
                return true;
            });
        }

        async void GetLocation()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, Interval));
                if (location == null)
                {
                    return;
                }

                App.IPos = location;
                var placemarks = await Geocoding.GetPlacemarksAsync(location);
                App.IPlaceMark = placemarks?.FirstOrDefault();

                await App.Database.SavePosTracksAsync(new POS_Tracking
                {
                    UID = Constants.getGUID(),
                    Lat = location.Latitude,
                    Lon = location.Longitude,
                    CreatedOn = Constants.getDate(),
                    Sent = 0
                });
            }
            catch (Exception ex)
            {
                App.Pos_err = "GPS Error: " + ex.Message;
            }
        }
    }
}
