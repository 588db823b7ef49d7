/*
 * Stand-ins for the game's own types that the plug-in reads, in the global namespace as the game
 * has them. Each singleton is the last one made. ScreenPointerManager holds one pointer per
 * pickup on the ground, keyed by its Transform; GameplayPlayerManager lists the players'
 * identities; PickupSpawner drops pickups where it is told.
 */
using Il2CppInterop.Runtime.InteropTypes;
using Unity.Netcode;
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public Singleton() => Instance = this as T;

    public static T Instance { get; private set; }
}

public class NetworkSingleton<T> : NetworkBehaviour where T : NetworkBehaviour
{
    public NetworkSingleton() => Instance = this as T;

    public static T Instance { get; private set; }
}

public enum PointerType
{
    CollectableHealth,
    CollectableMagnet,
    CollectableArtifact,
}

public class ScreenPointer : Il2CppObjectBase
{
    public PointerType pointerType;
}

public class ScreenPointerManager : Singleton<ScreenPointerManager>
{
    public Il2CppSystem.Collections.Generic.Dictionary<Transform, ScreenPointer> activePointers = new();
}

public class GameplayPlayerIdentity : NetworkBehaviour
{
    /// <summary>The player's wizard while it is up in a mission.</summary>
    public NetworkObject currentGameplayPlayer;
}

public class GameplayPlayerManager : Singleton<GameplayPlayerManager>
{
    public Il2CppSystem.Collections.Generic.List<GameplayPlayerIdentity> Identities = new();
}

public class PickupSpawner : NetworkSingleton<PickupSpawner>
{
    public GameObject HealthPickupPrefab;

    /// <summary>Puts a Health Potion pickup at <paramref name="position"/> and registers its pointer, as the game does for a dropped potion.</summary>
    public void SpawnPickup(Vector3 position, Quaternion rotation, GameObject prefab)
    {
        var pickup = new GameObject(prefab.name + "(Clone)");
        pickup.transform.position = position;
        pickup.transform.rotation = rotation;
        Singleton<ScreenPointerManager>.Instance.activePointers[pickup.transform] =
            new ScreenPointer { pointerType = PointerType.CollectableHealth };
    }
}
