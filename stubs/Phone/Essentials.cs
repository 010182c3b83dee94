// Stand-in for Xamarin.Essentials, whose device calls all throw on .NET: only the members the app
// calls, each working from this machine's settings:
// DEVICE_LOCATION "latitude,longitude" (unset: location is off), DEVICE_PHOTO (the file the gallery
// pick returns; unset: the pick is cancelled), DEVICE_CAMERA (the camera permission, Granted when
// unset), DEVICE_STORAGE (the folder of the secure-storage file). Launcher prints `open: URL`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string FilePath => Path.Combine(Environment.GetEnvironmentVariable("DEVICE_STORAGE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App2"), "securestorage.json");

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key) => Task.FromResult(Read().GetValueOrDefault(key));

        public static Task SetAsync(string key, string value)
        {
            var values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            return Task.CompletedTask;
        }
    }

    public enum GeolocationAccuracy
    {
        High
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("DEVICE_LOCATION")?.Split(',');
            return Task.FromResult(setting == null ? null : new Location
            {
                Latitude = double.Parse(setting[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(setting[1], CultureInfo.InvariantCulture)
            });
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLastKnownLocationAsync();
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("open: " + uri);
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync()
        {
            var photo = Environment.GetEnvironmentVariable("DEVICE_PHOTO");
            return Task.FromResult(photo == null ? null : new FileResult(photo));
        }
    }

    public sealed class DevicePlatform
    {
        public static readonly DevicePlatform Android = new DevicePlatform();
        public static readonly DevicePlatform iOS = new DevicePlatform();
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
        }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public static class Permissions
    {
        public class Camera
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<T>() => Task.FromResult(
            Enum.Parse<PermissionStatus>(Environment.GetEnvironmentVariable("DEVICE_CAMERA") ?? "Granted"));

        public static bool ShouldShowRationale<T>() => false;

        /// <summary>The member is asked; the answer is the setting, as the member gives it.</summary>
        public static Task<PermissionStatus> RequestAsync<T>()
        {
            Console.WriteLine("? Allow " + typeof(T).Name);
            return CheckStatusAsync<T>();
        }
    }
}
