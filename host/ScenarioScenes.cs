// Builds, in code, the scenario scenes ("Pharmacy", "Clinic", "Hospital", "City") from a table of
// the objects the code and the shipped scenarios look up by name, tag or type, and the avatar
// prefabs a scene's SpawnManager holds (NPCs by avatar name, players by profile index). No art.
using System;
using System.Collections.Generic;
using System.Linq;
using EvleNor;
using UnityEngine;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class ScenarioScenes
    {
        public const string All = "Pharmacy Clinic Hospital City";

        // One row an object: the scenes that hold it, its name ("<parent>/<name>" under another row's
        // object), its tag, where it stands, its components and the values a scene sets on them.
        public class Row
        {
            public string scenes, name, tag;
            public Vector3 position;
            public Type[] components;
            public Action<GameObject> setup;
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
            new Row(All, "NavMenu Camera", "MainCamera", new Vector3(10, 20, 10), typeof(Camera)) { setup = c => c.GetComponent<Camera>().enabled = false },
            new Row(All, "Floor", "Floor", new Vector3(10, 0, 10)) { setup = floor => floor.layer = 14 },
        }
        .Concat(new[] { "default", "Spectator", "Pharmacist", "Doctor", "Nurse", "Patient", "MedRep", "default.police" }.SelectMany((role, i) => Place(All, role, 2 + i, 2)))
        .Concat(Place(All, "Counter", 5, 8)).Concat(Place(All, "Waiting Room", 12, 8))
        .Concat(Place("Hospital Clinic", "Bed 1", 20, 15)).Concat(Place("City", "Street", 30, 30))
        .Concat(new[]
        {
            // The objects a player interacts with (objectName: the object's name).
            new Row(All, "Sink", null, new Vector3(3, 1, 10), typeof(InteractiveSink)),
            new Row(All, "Pen", null, new Vector3(5, 1, 7), typeof(TakeableObject)),
            // The phone's NPC holder holds the speech bubble its called NPCs speak through.
            new Row("Pharmacy Clinic", "Phone", null, new Vector3(4, 1, 7), typeof(InteractivePhone)) { setup = phone =>
                Object.Instantiate(Resources.Load<GameObject>("Speech Bubble"), (phone.GetComponent<InteractivePhone>().npcHolder = Scenes.Child(phone, "npcHolder")).transform) },
            // Tutorial messages beside objects, shown while tutorial mode is on.
            new Row(All, "Sink/Tutorial Message", null, new Vector3(3, 2, 10), typeof(Text), typeof(TutorialMessage)) { setup = m => m.GetComponent<Text>().text = "Tutorial/Wash your hands here" },
            new Row(All, "Pen/Tutorial Message", null, new Vector3(5, 2, 7), typeof(Text), typeof(TutorialMessage)) { setup = m => m.GetComponent<Text>().text = "Tutorial/Take the pen to make notes" },
            new Row("Hospital Clinic", "Vitals Monitor", null, new Vector3(21, 1, 15), typeof(InteractiveVitalsMonitor)),
            new Row("Hospital Clinic", "Bed 1/GEO_HospitalBlanket", null, new Vector3(20, 0, 16), typeof(SkinnedMeshRenderer)),
            // The hospital game's props: a pillow on a bed, and a street light that turns on in the dark.
            new Row("Hospital", "Bed 1/Pillow", null, new Vector3(20, 1, 15), typeof(Animator), typeof(HospitalSim.PillowController))
                { setup = pillow => pillow.GetComponent<HospitalSim.PillowController>().pillowDepressed = 0.5f },
            new Row("Hospital City", "Street Light", null, new Vector3(30, 0, 40), typeof(Animator), typeof(HospitalSim.StreetLightController)),
        })
        // The pharmacy: shelves (also a clinic's and a ward's) with their robot waypoints, the dispensing computer and
        // robot, a pre-placed box; a bed with its charts.
        .Concat(Enumerable.Range(0, 6).SelectMany(n => new[]
        {
            new Row("Pharmacy Clinic Hospital", "Shelf_" + n, null, new Vector3(2 * n, 0, 14), typeof(InteractiveInventory)),
            new Row("Pharmacy Clinic Hospital", "Shelf " + n + " Waypoint", null, new Vector3(2 * n, 0, 13)),
        }))
        .Concat(new[]
        {
            new Row("Pharmacy", "Dispensing Computer", null, new Vector3(6, 1, 9), typeof(SydaNex.InteractiveDispensingComputer)),
            new Row("Pharmacy", "Dispensing Robot", null, new Vector3(14, 0, 14), typeof(Animator), typeof(UnityEngine.AI.NavMeshAgent), typeof(SydaNex.DispensingRobot)),
            new Row("Pharmacy", "Robot Dispensary Waypoint", null, new Vector3(7, 0, 10)),
            new Row("Pharmacy", "Robot Dock Waypoint", null, new Vector3(14, 0, 14)),
            new Row("Pharmacy", "Paracetamol Box", null, new Vector3(5, 1, 8.5f), typeof(SydaNex.ManualPhysicalTakeableProduct)),
            new Row("Hospital Clinic", "Bed 1", null, new Vector3(20, 0, 16), typeof(SydaNex.InteractiveHospitalBed)),
            new Row("Hospital Clinic", "Bed 1 Patient Chart", null, new Vector3(20, 1, 17), typeof(SydaNex.InteractivePatientChart)),
            new Row("Hospital Clinic", "Nurses Station Patient Chart", null, new Vector3(25, 1, 10), typeof(SydaNex.InteractivePatientChart)),
            // The devices a patient wears, found by their tags (Attachment.Attach), on a trolley they go back to.
            new Row(All, "Device Trolley", null, new Vector3(21, 1, 14)),
        })
        .Concat(new[] { "PulseOximeter", "BloodPressureCuff", "OxygenMask", "Ventilator", "IVCannula", "ECGProbe1" }.Select(d => new Row(All, "Device Trolley/" + d, d, new Vector3(21, 1, 14))))
        .ToList();

        // The NPC avatars the shipped scenarios name, and the player avatars the profile offers.
        public static readonly string[] NPCAvatars = { "middle_aged_man", "middle_aged_anglo_woman", "young_woman", "old_man", "police_officer" };
        public static readonly string[] PlayerAvatars = { "Female Pharmacist", "Male Pharmacist" };
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // Builds the named scenario scene.
        public static void Build(string scene)
        {
            var objects = new Dictionary<Row, GameObject>();
            foreach (var row in Rows.Where(r => r.scenes.Split(' ').Contains(scene)))
            {
                var go = objects[row] = new GameObject(row.name.Split('/')[^1]);
                if (row.tag != null) go.tag = row.tag;
                go.transform.position = row.position;
            }
            foreach (var (row, go) in objects.Where(o => o.Key.name.Contains('/')))
                go.transform.SetParent(objects.Values.First(p => p.name == row.name.Split('/')[0]).transform, true);
            // Children's components first: a parent's Awake finds its parts.
            foreach (var (row, go) in objects.OrderByDescending(o => o.Key.name.Count(c => c == '/')))
                foreach (var t in row.components) go.AddComponent(t);
            foreach (var (row, go) in objects)
            {
                row.setup?.Invoke(go);
                if (go.GetComponent<InteractiveObject>() is InteractiveObject io)
                {
                    io.objectName = io.displayName = io.examineText = go.name;
                    io.canExamine = true;
                    if (io is TakeableObject takeable) takeable.visualInspectionImage = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                }
            }
            Pharmacy.SetUp();
            foreach (var c in Object.FindObjectsOfType<MonoBehaviour>().Where(c => c.gameObject.scene.name == scene))
                Scenes.FillReferences(c.gameObject, c, 0);
        }

        // The game system's play parts: the narrator, and the avatar prefabs on its SpawnManager, also held by the
        // Addressables catalog under their names.
        public static void GameSystem(GameObject system)
        {
            var spawnManager = system.GetComponentInChildren<SpawnManager>(true);
            var narrator = spawnManager.GetComponent<SimSceneManager>().narrator = Scenes.Child(spawnManager.gameObject, "NARRATOR").AddComponent<Conversationalist>();
            narrator.objectName = "NARRATOR";
            narrator.npcID = "narrator";
            spawnManager.availableNPCs = NPCAvatars.Select(n => Avatar(n, typeof(Animator), typeof(AudioSource))).ToArray();
            // The rig's bones that are a patient's mount points (PharmacyPatientNPC.Awake finds them by path).
            foreach (var npc in spawnManager.availableNPCs)
                foreach (var bone in new[] { "LeftShoulder/mixamorig:LeftArm/mixamorig:LeftForeArm/mixamorig:LeftHand/mixamorig:LeftHandRing1", "RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm", "Neck/mixamorig:Head/MouthMountPoint" })
                    UI(npc, "mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:" + bone);
            spawnManager.playerPrefabs = PlayerAvatars.Select(n => Avatar(n, typeof(Animator), typeof(PlayerNetworked), typeof(PlayerWalker), typeof(WeaponsSystem))).ToArray();
            foreach (var player in spawnManager.playerPrefabs) player.GetComponent<PlayerNetworked>().profilePic = new Texture2D(1, 1, TextureFormat.RGB24, false);
            spawnManager.addressableLabels = NPCAvatars;
            spawnManager.addressableNPCAssetRefs = NPCAvatars.Select(n => new AssetReferenceGameObject(n)).ToArray();
            Addressables.catalog = key => prefabs.TryGetValue(key as string ?? "", out var p) ? p : null;

            system.transform.Find("Main Camera").gameObject.AddComponent<DisableableMouseLook>();

            // The context menu's buttons, one an action of the object looked at.
            var context = system.GetComponentInChildren<EvleNor.ContextMenu>(true).canvasUI;
            var contextPopulator = context.AddComponent<ContextMenuPopulator>();
            contextPopulator.titleText = UI(context, "Title", typeof(Text)).GetComponent<Text>();
            contextPopulator.buttonListTransform = UI(context, "Buttons").transform;
            contextPopulator.contextMenuButtonPrefab = Prefab("Context Menu Button", "", typeof(Button));
            UI(contextPopulator.contextMenuButtonPrefab, "ButtonText", typeof(Text));

            // The dialog menu: its class tabs above, its option buttons below. Its canvas is active from
            // the start (closed by its animator, as a scene holds it), so the populator is there at once.
            var dialog = system.GetComponentInChildren<DialogMenu>(true).canvasUI;
            dialog.SetActive(true);
            var tabs = UI(dialog, "TabGroupLayout");
            UI(tabs, "CloseButton", typeof(Button));
            UI(tabs, "AddDialogOptionButton", typeof(Button));
            UI(tabs, "ExpandableBlankSpace", typeof(LayoutElement));
            var scroll = UI(dialog, "Scroll View", typeof(ScrollRect)).GetComponent<ScrollRect>();
            scroll.verticalScrollbar = UI(dialog, "Scroll View/Scrollbar", typeof(Scrollbar)).GetComponent<Scrollbar>();
            var dialogPopulator = UI(dialog, "Scroll View/Viewport/Options").AddComponent<DialogMenuPopulator>();
            dialogPopulator.scrollRect = scroll;
            dialogPopulator.headingTabsTransform = tabs.transform;
            dialogPopulator.viewportTransform = UI(dialog, "Scroll View/Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
            dialogPopulator.invisibleCloseButton = UI(dialog, "InvisibleCloseButton", typeof(Button)).GetComponent<Button>();
            dialogPopulator.tabPrefab = Prefab("Dialog Tab", "TabHeading/Text", typeof(Button), typeof(SelectableColorModifier));
            dialogPopulator.tabPrefab.GetComponent<SelectableColorModifier>().element = dialogPopulator.tabPrefab.GetComponent<Button>();
            UI(dialogPopulator.tabPrefab, "TabHeading/IndicatorSpacer/Indicator/Text", typeof(TextMeshProUGUI));
            dialogPopulator.dialogOptionPrefab = Prefab("Dialog Option", "ButtonText", typeof(RectTransform), typeof(Button), typeof(Animator));
            UI(dialogPopulator.dialogOptionPrefab, "EditButton", typeof(Button)).SetActive(false);
            UI(dialogPopulator.dialogOptionPrefab, "EditResponseButton", typeof(Button)).SetActive(false);
            Scenes.FillReferences(system, dialogPopulator, 0);

            // The score card: the score items, the summary beside them and the card's buttons.
            var scoreCard = system.GetComponentInChildren<ScoreCardMenu>(true);
            Object.DestroyImmediate(scoreCard.scoreCardPopulator.gameObject);
            var card = scoreCard.canvasUI;
            var scores = scoreCard.scoreCardPopulator = UI(card, "ScoreItems").AddComponent<ScoreCardPopulator>();
            scores.summaryTransform = UI(card, "SummaryPanel").transform;
            foreach (var name in new[] { "Points", "Percentage" }) UI(card, "SummaryPanel/" + name, typeof(Text));
            UI(card, "SummaryPanel/OverallMark", typeof(TextMeshProUGUI));
            scores.timeTaken = UI(card, "TimeTaken", typeof(Text)).GetComponent<Text>();
            scores.isBestHeader = UI(card, "IsBestHeader");
            scores.scoreItemPrefab = Prefab("Score Item", "", typeof(RectTransform));
            foreach (var name in new[] { "Action", "Feedback", "Score" }) UI(scores.scoreItemPrefab, name, typeof(Text));
            UI(scores.scoreItemPrefab, "IsBestToggle", typeof(Toggle));
            scores.followUpScenarioMessagePrefab = Prefab("Follow Up Message", "", typeof(Text));
            scores.followUpScenarioMessagePrefab.GetComponent<Text>().text = "Score Card/Follow up scenario";
            // The buttons a scene wires to TryAgain, ContinueToNext and close (typed: call "Main Menu" <menu>.TryAgain).
            scores.tryAgainButtonGO = UI(card, "TryAgainButton", typeof(Button));
            scores.playNextButtonGO = UI(card, "PlayNextButton", typeof(Button));
            scores.examSummaryButtonGO = UI(card, "ExamSummaryButton", typeof(Button));
            scores.learningObjectivesButtonGO = UI(card, "LearningObjectivesButton", typeof(Button));
            scores.referencesButtonGO = UI(card, "ReferencesButton", typeof(Button));

            // The inventory: one button an item carried (its name and icon), a message beside them.
            var inventory = system.GetComponentInChildren<InventoryMenu>(true);
            UI(inventory.populator.inventoryButtonPrefab, "", typeof(Button));
            UI(inventory.populator.inventoryButtonPrefab, "ButtonText", typeof(Text));
            UI(inventory.populator.inventoryButtonPrefab, "Icon", typeof(RawImage));
            inventory.populator.errorMessage = UI(inventory.canvasUI, "ErrorMessage", typeof(Text)).GetComponent<Text>();

            // The image menu's picture, laid out to the image.
            UI(system.GetComponentInChildren<ImageMenu>(true).uiImage.gameObject, "", typeof(RectTransform), typeof(LayoutElement));

            // The high scores: the scenario and version choices above the board of scores.
            var highScores = system.GetComponentInChildren<HighScoresMenu>(true);
            foreach (var name in new[] { "Player", "Version", "Region", "Score" }) UI(highScores.scoreBoardPopulator.scoreItemPrefab, name, typeof(Text));
            UI(highScores.canvasUI, "ScenariosDropdown", typeof(Dropdown), typeof(ScenariosDropdown));
        }

        // A UI object at a path under the parent (made where missing), with the given components.
        static GameObject UI(GameObject parent, string path, params Type[] components)
        {
            foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                parent = parent.transform.Find(name)?.gameObject ?? Scenes.Child(parent, name);
            foreach (var t in components) if (parent.GetComponent(t) == null) parent.AddComponent(t);
            return parent;
        }

        // A UI prefab with its label (a TextMeshPro text at the given path) and components.
        static GameObject Prefab(string name, string label, params Type[] components)
        {
            var prefab = new GameObject(name);
            EngineLoop.MarkAsPrefab(prefab);
            if (label != "") UI(prefab, label, typeof(TextMeshProUGUI));
            return UI(prefab, "", components);
        }

        // A click on a world object: the pointer rests on it and the user taps, as on the screen.
        public static void Tap(GameObject target)
        {
            Physics.pointer = target.GetComponent<Collider>() ?? target.AddComponent<BoxCollider>();
            ControlSchemeHandler.isTapping = true; // for one frame, as a tap lasts
            EngineLoop.Step(1 / 30f);
            ControlSchemeHandler.isTapping = false;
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
