using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace App2.Controller
{
    public class _CameraPermission
	{
		public _CameraPermission()
		{
			
		}
		/// <summary>
		/// Returns Granted at once when already granted. Otherwise it prompts the user, except on
		/// iOS after a denial, where the current status is returned unchanged.
		/// </summary>
		public async System.Threading.Tasks.Task<PermissionStatus> CheckAndRequestCameraPermission()
		{
			PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
			if (status == PermissionStatus.Granted)
				return status;

			if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
			{
				// On iOS once a permission has been denied it may not be requested again from the application
				return status;
			}

			if (Permissions.ShouldShowRationale<Permissions.Camera>())
			{
			}

			status = await Permissions.RequestAsync<Permissions.Camera>();

			return status;
		}

	}
}
