// Stand-in for the phone's side of Xamarin.Essentials: the members the app calls, same declaring types and signatures as the package; preferences in memory, launcher/file picker driven by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>
        /// Held only in memory, unlike the package, which persists preferences on the device.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static T Read<T>(string key, T defaultValue)
        {
            lock (values) return values.TryGetValue(key, out var v) ? (T)v : defaultValue;
        }

        static void Write(string key, object value)
        {
            lock (values)
                if (value == null) values.Remove(key);
                else values[key] = value;
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static double Get(string key, double defaultValue) => Read(key, defaultValue);
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
        public static void Set(string key, double value) => Write(key, value);
        public static void Clear() { lock (values) values.Clear(); }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Settable, and Internet unless changed, unlike the package's read-only device state.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class Launcher
    {
        public static List<Uri> Opened = new List<Uri>();

        /// <summary>
        /// Records the URI and opens nothing, unlike the package.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    public class PickOptions { }

    public static class FilePicker
    {
        public static FileResult Next;

        /// <summary>
        /// Hands back preset Next once; the package shows a picker.
        /// </summary>
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var picked = Next;
            Next = null;
            return Task.FromResult(picked);
        }
    }

    public abstract class FileBase
    {
        internal FileBase(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public readonly struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => name ?? "";
    }

    /// <summary>
    /// Fixed values, where the package reads the device.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Name => "Pixel 6";
        public static string Manufacturer => "Google";
        public static string Model => "Pixel 6";
        public static Version Version => new Version(13, 0);
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public static class Battery
    {
        public static double ChargeLevel => 0.8;
    }
}
