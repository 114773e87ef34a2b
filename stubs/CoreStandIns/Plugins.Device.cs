// Stand-ins for Plugin.Connectivity (the phone's network, which the phone's stand-in turns on and
// off), Plugin.DeviceInfo (the platform is Android), ModernHttpClient's handler and App Center
// Analytics (events are kept in memory and sent nowhere).
using System;
using System.Collections.Generic;
using System.Net.Http;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// Whether the phone's network is on; the phone sets it.
        /// </summary>
        public bool IsConnected { get; set; } = true;
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android,
        iOS,
        WindowsPhone,
        Windows
    }

    public interface IDeviceInfo
    {
        Platform Platform { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();

        class DeviceInfoImplementation : IDeviceInfo
        {
            public Platform Platform => Platform.Android;
        }
    }
}

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        public bool DisableCaching { get; set; }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        const int Kept = 500;
        static readonly Queue<KeyValuePair<string, IDictionary<string, string>>> _events = new Queue<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>
        /// Keeps the last events tracked, newest last; nothing is sent anywhere.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (_events)
            {
                _events.Enqueue(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
                if (_events.Count > Kept)
                    _events.Dequeue();
            }
        }
    }
}
