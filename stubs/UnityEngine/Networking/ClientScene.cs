// Stand-in for UnityEngine.Networking.ClientScene: the prefabs a client creates spawned objects from.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class ClientScene
    {
        // Registered prefabs by name; a spawned clone is matched by its name without "(Clone)".
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab.GetComponent<NetworkIdentity>() == null)
            {
                Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
                return;
            }
            prefabs[prefab.name] = prefab;
        }
    }
}
