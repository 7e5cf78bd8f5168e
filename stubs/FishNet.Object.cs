/*
 * Stand-in for FishNet's networked component: only whether the local player owns it.
 */
using UnityEngine;

namespace FishNet.Object;

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsOwner;
}
