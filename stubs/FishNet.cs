/*
 * Stand-in for FishNet's lookup of the running network manager, which the host's part sets.
 */
using FishNet.Managing;

namespace FishNet;

public static class InstanceFinder
{
    public static NetworkManager NetworkManager;
}
