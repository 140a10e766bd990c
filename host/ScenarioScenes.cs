// Builds, in code, the scenario scenes ("Pharmacy", "Clinic", "Hospital", "City") from a table of
// the objects the code and the shipped scenarios look up by name, tag or type, and the avatar
// prefabs a scene's SpawnManager holds (NPCs by avatar name, players by profile index). No art.
using System;
using System.Collections.Generic;
using System.Linq;
using EvleNor;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Host
{
    public static class ScenarioScenes
    {
        public const string All = "Pharmacy Clinic Hospital City";

        // One row an object: the scenes that hold it, its name, its tag, where it stands and its components.
        public class Row
        {
            public string scenes, name, tag;
            public Vector3 position;
            public Type[] components;
            public Row(string scenes, string name, string tag, Vector3 position, params Type[] components)
            {
                this.scenes = scenes; this.name = name; this.tag = tag; this.position = position; this.components = components;
            }
        }

        // A spawn point "<name> Spawn Point" with the waypoint "<name> Waypoint" beside it.
        static IEnumerable<Row> Place(string scenes, string name, float x, float z) => new[]
        {
            new Row(scenes, name + " Spawn Point", null, new Vector3(x, 0, z), typeof(SpawnPoint)),
            new Row(scenes, name + " Waypoint", "waypoint", new Vector3(x, 0, z + 1)),
        };

        public static readonly List<Row> Rows = new List<Row>
        {
            new Row(All, "LightsManager", null, Vector3.zero, typeof(LightsManager)),
            new Row(All, "Ceiling Light", null, new Vector3(10, 3, 10), typeof(Light)),
            new Row(All, "Player Parent", null, Vector3.zero),
            new Row(All, "AttachToPlayerHead", null, Vector3.zero),
            new Row(All, "NavMenu Camera", null, new Vector3(10, 20, 10), typeof(Camera)),
        }
        .Concat(new[] { "default", "Spectator", "None", "Pharmacist", "Doctor", "Nurse", "Patient", "MedRep" }.SelectMany((role, i) => Place(All, role, 2 + i, 2)))
        .Concat(Place(All, "Counter", 5, 8)).Concat(Place(All, "Waiting Room", 12, 8))
        .Concat(Place("Hospital Clinic", "Bed 1", 20, 15)).Concat(Place("City", "Street", 30, 30))
        .ToList();

        // The NPC avatars the shipped scenarios name, and the player avatars the profile offers.
        public static readonly string[] NPCAvatars = { "middle_aged_man", "middle_aged_anglo_woman", "young_woman", "old_man", "police_officer" };
        public static readonly string[] PlayerAvatars = { "Female Pharmacist", "Male Pharmacist" };
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // Builds the named scenario scene.
        public static void Build(string scene)
        {
            foreach (var row in Rows.Where(r => r.scenes.Split(' ').Contains(scene)))
            {
                var go = new GameObject(row.name);
                if (row.tag != null) go.tag = row.tag;
                go.transform.position = row.position;
                foreach (var t in row.components) go.AddComponent(t);
            }
            foreach (var c in Object.FindObjectsOfType<MonoBehaviour>().Where(c => c.gameObject.scene.name == scene))
                Scenes.FillReferences(c.gameObject, c, 0);
        }

        // The game system's play parts: the narrator, and the avatar prefabs on its SpawnManager, also held by the
        // Addressables catalog under their names.
        public static void GameSystem(GameObject system)
        {
            var spawnManager = system.GetComponentInChildren<SpawnManager>(true);
            spawnManager.GetComponent<SimSceneManager>().narrator = Scenes.Child(spawnManager.gameObject, "Narrator").AddComponent<Conversationalist>();
            spawnManager.availableNPCs = NPCAvatars.Select(n => Avatar(n, typeof(Animator), typeof(AudioSource))).ToArray();
            spawnManager.playerPrefabs = PlayerAvatars.Select(n => Avatar(n, typeof(Animator), typeof(PlayerNetworked), typeof(PlayerWalker))).ToArray();
            spawnManager.addressableLabels = NPCAvatars;
            spawnManager.addressableNPCAssetRefs = NPCAvatars.Select(n => new AssetReferenceGameObject(n)).ToArray();
            Addressables.catalog = key => prefabs.TryGetValue(key as string ?? "", out var p) ? p : null;
        }

        static GameObject Avatar(string name, params Type[] components)
        {
            var prefab = new GameObject(name);
            EngineLoop.MarkAsPrefab(prefab);
            Scenes.Child(prefab, "Head");
            foreach (var t in components) prefab.AddComponent(t);
            foreach (var c in prefab.GetComponents<MonoBehaviour>()) Scenes.FillReferences(prefab, c, 0);
            return prefabs[name] = prefab;
        }
    }
}
