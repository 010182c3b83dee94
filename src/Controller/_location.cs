/*
 * Stores the device position in the session's longlat field. It tries the cached last-known fix
 * first, then a fresh high-accuracy fix with a 30-second timeout.
 */
using System;
using Xamarin.Essentials;

namespace App2.Controller
{
    public class _location
	{
		public _location()
		{
			
		}

		public async System.Threading.Tasks.Task<bool> GetCurrentLocationAsync(MySession _mysession)
		{
			try
			{
				var location = await Geolocation.GetLastKnownLocationAsync();

				if (location == null)
				{
					location = await Geolocation.GetLocationAsync(new GeolocationRequest
					{
						DesiredAccuracy = GeolocationAccuracy.High,
						Timeout = TimeSpan.FromSeconds(30)
					});
				}

				if (location != null)
				{
					// Longitude comes before latitude, and invariant culture keeps the decimal
					// point as a dot, e.g. "-0.1276,51.5072".
					_mysession.longlat = location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (Exception ex)
			{
				// Unable to get location
				Console.WriteLine(ex.Message);
			}

			return false;
		}
	}
}
