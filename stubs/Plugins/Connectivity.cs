// Stand-in for the Xam.Plugin.Connectivity package: reports the host-controlled StandIns.Phone.IsConnected.
using StandIns;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Unlike the plugin's interface, this one has only IsConnected, with no ConnectivityChanged
    /// event.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new PhoneConnectivity();

        private sealed class PhoneConnectivity : IConnectivity
        {
            public bool IsConnected => Phone.IsConnected;
        }
    }
}
