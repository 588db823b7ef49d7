/*
 * Stand-in for Unity Netcode's networked components. There is no network here: the stand-in game
 * says which objects are owned by this player and whether this game is the server.
 */
using System;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkBehaviour : MonoBehaviour
{
    public NetworkBehaviour() { }

    public NetworkBehaviour(IntPtr pointer) : base(pointer) { }

    public bool IsOwner { get; set; }
    public bool IsServer { get; set; }
}

public class NetworkObject : MonoBehaviour
{
}
