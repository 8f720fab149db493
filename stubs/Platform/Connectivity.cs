// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): IsConnected is the machine's real
// network state, true when any interface other than loopback is up.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity.Abstractions
{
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
        public static IConnectivity Current { get; } = new MachineConnectivity();

        class MachineConnectivity : IConnectivity
        {
            public bool IsConnected =>
                NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    n.OperationalStatus == OperationalStatus.Up);
        }
    }
}
