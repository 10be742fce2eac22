// Stand-in for the phone's devices and storage (Windows Phone 7.1 SDK): the GPS (System.Device.Location), the compass
// (Microsoft.Devices.Sensors), XNA's keyboard dialog (Microsoft.Xna.Framework.GamerServices) and
// IsolatedStorageSettings. The GPS position and the compass heading come from the host (the emulator or a test).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Threading;

namespace System.Device.Location
{
    /// <summary>
    /// The host feeds a fix through SetDevicePosition and a heading through SetHeading. Watchers
    /// and compasses join static lists on Start and leave them on Stop, and each listed one gets
    /// every update. Watcher events go through the UI dispatcher queue, while compass events are
    /// raised at once on the host's thread.
    /// </summary>
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }
    public enum GeoPositionAccuracy { Default, High }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();
        public GeoCoordinate() : this(double.NaN, double.NaN) { }
        /// <summary>
        /// There is no range check, so a latitude of 100 is kept, where System.Device.Location
        /// throws ArgumentOutOfRangeException; Course and Speed also start at 0 here rather than
        /// NaN.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Course { get; set; }
        public double Speed { get; set; }
        public bool IsUnknown => double.IsNaN(Latitude) || double.IsNaN(Longitude);

        // The great-circle distance in metres (haversine, on a sphere of the Earth's mean radius).
        public double GetDistanceTo(GeoCoordinate other)
        {
            double rad = Math.PI / 180, dLat = (other.Latitude - Latitude) * rad, dLon = (other.Longitude - Longitude) * rad;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Latitude * rad) * Math.Cos(other.Latitude * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition() { }
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public T Location { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; }
    }

    public interface IGeoPositionWatcher<T>
    {
        GeoPosition<T> Position { get; }
        GeoPositionStatus Status { get; }
        event EventHandler<GeoPositionChangedEventArgs<T>> PositionChanged;
        event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        void Start();
        void Start(bool suppressPermissionPrompt);
        bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout);
        void Stop();
    }

    // The device's GPS: its position is the host's. Start sets Status at once (Ready with a position, NoData without)
    // and posts StatusChanged and PositionChanged; a new device position posts PositionChanged to started watchers.
    public class GeoCoordinateWatcher : IGeoPositionWatcher<GeoCoordinate>
    {
        static GeoCoordinate device;
        static readonly List<GeoCoordinateWatcher> Started = new List<GeoCoordinateWatcher>();

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }
        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);
        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.Disabled;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start() => Start(false);

        public void Start(bool suppressPermissionPrompt)
        {
            Status = device == null ? GeoPositionStatus.NoData : GeoPositionStatus.Ready;
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
            PostStatus();
            PostPosition();
        }

        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            // TryStart always returns true and never waits on the timeout, unlike the phone, which
            // reports false when the watcher does not start in time.
            Start(suppressPermissionPrompt);
            return true;
        }

        public void Stop()
        {
            Status = GeoPositionStatus.Disabled;
            Started.Remove(this);
        }

        // The host gives the device a position (null: no fix), before the app starts or while it runs.
        internal static void SetDevicePosition(GeoCoordinate position, bool starting)
        {
            device = position;
            if (starting)
            {
                Started.Clear();
            }
            foreach (var watcher in Started.ToList())
            {
                if (watcher.Status == GeoPositionStatus.NoData)
                {
                    watcher.Status = GeoPositionStatus.Ready;
                    watcher.PostStatus();
                }
                watcher.PostPosition();
            }
        }

        void PostStatus() => Dispatcher.UI.BeginInvoke(() => StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(Status)));

        void PostPosition()
        {
            var location = device;
            if (location == null)
            {
                return;
            }
            Dispatcher.UI.BeginInvoke(() =>
            {
                if (Status == GeoPositionStatus.Ready)
                {
                    // Only latitude and longitude are copied, so delivered positions carry a
                    // Course and Speed of 0 whatever the host gave.
                    Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, new GeoCoordinate(location.Latitude, location.Longitude));
                    PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
                }
            });
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class SensorReadingEventArgs<T> : EventArgs
    {
        public T SensorReading { get; set; }
    }

    public struct CompassReading
    {
        public double TrueHeading { get; set; }
    }

    // The compass: supported; a heading from the host raises CurrentValueChanged on started compasses.
    public class Compass
    {
        static readonly List<Compass> Started = new List<Compass>();
        /// <summary>
        /// Always supported here, where the real value depends on the device.
        /// </summary>
        public static bool IsSupported => true;
        public TimeSpan TimeBetweenUpdates { get; set; }
        public bool IsDataValid { get; private set; }
        public event EventHandler<SensorReadingEventArgs<CompassReading>> CurrentValueChanged;

        public void Start()
        {
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
        }

        public void Stop() => Started.Remove(this);

        internal static void Reset() => Started.Clear();

        internal static void SetHeading(double trueHeading)
        {
            foreach (var compass in Started.ToList())
            {
                compass.IsDataValid = true;
                // Raised at once on the caller's thread, while the phone's sensors raise it on a
                // background thread; TimeBetweenUpdates plays no part here.
                compass.CurrentValueChanged?.Invoke(compass, new SensorReadingEventArgs<CompassReading> { SensorReading = new CompassReading { TrueHeading = trueHeading } });
            }
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    // XNA's keyboard dialog: prints its title, description and default text and takes the next input line as the
    // typed text; an empty line or the end of input cancels. The callback is called after that, on the UI queue.
    public static class Guide
    {
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + title + "] " + description + " (default: " + defaultText + ")  (type a line; empty cancels)");
            // This blocks on console input and returns a completed result, where XNA shows the
            // keyboard and returns at once; an empty line gives null text here, as a cancel does.
            string line = Console.In.ReadLine();
            Console.WriteLine("> " + line);
            var result = new KeyboardInputResult { AsyncState = state, Text = string.IsNullOrEmpty(line) ? null : line };
            if (callback != null)
            {
                Dispatcher.UI.BeginInvoke(() => callback(result));
            }
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result) => ((KeyboardInputResult)result).Text;

        class KeyboardInputResult : IAsyncResult
        {
            internal string Text;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle => null;
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings: a dictionary that Save() writes to the app's isolated store, loaded afresh when an app starts.
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> values;

        IsolatedStorageSettings(Dictionary<string, object> values) { this.values = values; }

        public static IsolatedStorageSettings ApplicationSettings => applicationSettings ?? (applicationSettings = Load());

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public void Add(string key, object value) => values.Add(key, value);

        public void Save()
        {
            using (var stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(FileName, FileMode.Create))
            {
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, values);
            }
        }

        internal static void Reload() => applicationSettings = null;

        static IsolatedStorageSettings Load()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName))
            {
                return new IsolatedStorageSettings(new Dictionary<string, object>());
            }
            using (var stream = store.OpenFile(FileName, FileMode.Open))
            {
                return new IsolatedStorageSettings((Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
            }
        }
    }
}
