/*
 * Stand-in for FishNet's network manager: only whether this game instance is the server.
 */
using UnityEngine;

namespace FishNet.Managing;

public class NetworkManager : MonoBehaviour
{
    public bool IsServer;
}
