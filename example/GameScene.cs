/*
 * Builds the game's scene in code and keeps handles to its parts for the runner. Load makes every
 * object under an inactive root, fills private serialized fields through Set, and activates the
 * root last. That order means Awake and OnEnable find their fields filled, and Start follows on
 * the first frame. Templates for the bullet, the unit and the hit effect stay asleep under an
 * inactive Prefabs object. Click and UnitsById reach private fields of ControllerUI and
 * ManagerUnits by name through the same reflection helpers, and Status turns them into one line of
 * state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// The scene that Unity would load, built in code. Serialized fields are set by reflection while the
/// scene root is still inactive, as the engine's loader does, so Awake, OnEnable and Start then run in
/// the engine's order. Prefabs sit under an inactive object, as assets do; art is left blank.
/// </summary>
public class GameScene
{
    /// <summary>
    /// Layer numbers for tower and unit objects. Masks are built from them as 1 &lt;&lt; layer, so
    /// towers give 256 and units 512, and a collider counts in a query only if its layer's bit is
    /// set.
    /// </summary>
    public const int TowerLayer = 8;
    public const int UnitLayer = 9;

    /// <summary>
    /// Each name is an argument the runner accepts and, with an underscore in front, the
    /// ControllerUI field that Load fills and Click reads.
    /// </summary>
    public static readonly string[] Buttons = {
        "creat1", "creat2", "creat3", "creat4", "creat5", "attak1", "attak2", "attak3", "attak4", "attak5", "attakAll",
        "timeScale1", "timeScale3", "timeScale5", "timeScale7", "timeScale10"
    };

    public ControllerUI UI;
    public ManagerUnits Units;
    public UnitSpawner Spawner;
    public BoxCollider SpawnArea;
    public List<ControllerTower> Towers = new();
    public List<Image> TowerFills = new();
    public ControllerEffectsPool Effects;
    public ManagerMusikGame Music;
    public AudioSource BackGround, Jump;
    public AudioClip BackgroundMain, BackgroundPause;
    public List<AudioClip> RoadMusic;

    public static GameScene Load() {
        var scene = new GameScene();
        var root = new GameObject("Scene");
        root.SetActive(false);
        Transform prefabs = Make("Prefabs", root.transform, Vector3.zero).transform;
        // An inactive parent keeps every template below it from waking and hides it from
        // FindObjectsOfType, so the template unit's collider never answers physics queries.
        prefabs.gameObject.SetActive(false);

        GameObject camera = Make("Main Camera", root.transform, new Vector3(0, 15, -12));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // From (0, 15, -12) this looks forward and tilts down by about 25 degrees, since atan(15 /
        // 32) is about 25.1.
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0, -15, 32));

        GameObject game = Make("ControllerGame", root.transform, Vector3.zero);
        ControllerGame controllerGame = game.AddComponent<ControllerGame>();

        GameObject towers = Make("ManagerTowers", game.transform, Vector3.zero);
        ManagerTowers managerTowers = towers.AddComponent<ManagerTowers>();
        BulletTower bullet = Make("Bullet", prefabs, Vector3.zero).AddComponent<BulletTower>();
        // Tower 0 stands at z 20 and tower 1 at z 35, and both share the one inactive bullet
        // template.
        for (int i = 0; i < 2; i++)
            scene.AddTower((TowerId)i, towers.transform, new Vector3(0, 0, 20 + 15 * i), bullet);
        Set(managerTowers, "_towers", scene.Towers);

        GameObject units = Make("ManagerUnits", game.transform, Vector3.zero);
        scene.Units = units.AddComponent<ManagerUnits>();
        scene.Spawner = units.AddComponent<UnitSpawner>();
        scene.SpawnArea = Make("SpawnArea", units.transform, Vector3.zero).AddComponent<BoxCollider>();
        // A 10 by 1 by 4 box around the origin on layer 0, which is in neither mask, so no tower
        // or unit query finds it.
        scene.SpawnArea.size = new Vector3(10, 1, 4);
        Set(scene.Spawner, "_spawnCollider", scene.SpawnArea);
        Set(scene.Spawner, "_controllerUnit", MakeUnit(prefabs));
        // The cast matters: FieldInfo.SetValue applies no user-defined conversion, so a plain int
        // would not be accepted by a LayerMask field and the call would throw.
        Set(scene.Spawner, "_unitLayer", (LayerMask)(1 << UnitLayer));
        Set(scene.Units, "_positionToCreateUnit", scene.SpawnArea.transform);
        Set(scene.Units, "_unitSpawner", scene.Spawner);
        Set(controllerGame, "_managerUnits", scene.Units);
        Set(controllerGame, "_managerTowers", managerTowers);

        GameObject ui = Make("UI", root.transform, Vector3.zero);
        scene.UI = ui.AddComponent<ControllerUI>();
        foreach (string name in Buttons)
            Set(scene.UI, "_" + name, Make(name, ui.transform, Vector3.zero).AddComponent<Button>());

        GameObject hit = Make("HitUnit", prefabs, Vector3.zero);
        // The PooledEffect and its ParticleSystem sit on one object, so the particle system's Stop
        // reaches the PooledEffect's OnParticleSystemStopped.
        Set(hit.AddComponent<PooledEffect>(), "_particle", hit.AddComponent<ParticleSystem>());
        scene.Effects = Make("Effects", root.transform, Vector3.zero).AddComponent<ControllerEffectsPool>();
        Set(scene.Effects, "_effects", new List<EffectPoolData> { new EffectPoolData { Type = EffectType.HitUnit, Prefab = hit.GetComponent<PooledEffect>() } });

        GameObject music = Make("Music", root.transform, Vector3.zero);
        scene.Music = music.AddComponent<ManagerMusikGame>();
        scene.BackGround = music.AddComponent<AudioSource>();
        scene.Jump = music.AddComponent<AudioSource>();
        // Each clip is 44100 samples at 44100 Hz, so its length is 1 s.
        scene.Jump.clip = Clip("Jump");
        scene.BackgroundMain = Clip("Main");
        scene.BackgroundPause = Clip("Pause");
        scene.RoadMusic = new List<AudioClip> { Clip("Road1"), Clip("Road2") };
        Set(scene.Music, "_backGround", scene.BackGround);
        Set(scene.Music, "_playerJump", scene.Jump);
        Set(scene.Music, "_backgroundMain", scene.BackgroundMain);
        Set(scene.Music, "_backgroundPause", scene.BackgroundPause);
        Set(scene.Music, "_backgroundRoadMusic", scene.RoadMusic);

        // Activating the root last makes SyncTree wake the tree depth-first: an object's
        // components in the order they were added, then its children. The Prefabs subtree stays
        // asleep.
        root.SetActive(true);
        return scene;
    }

    /// <summary>
    /// A name outside Buttons finds no field, so Field returns null and the call throws a
    /// NullReferenceException.
    /// </summary>
    public void Click(string button) => Get<Button>(UI, "_" + button).onClick.Invoke();

    /// <summary>
    /// Read from ManagerUnits on each access, so it shows the manager's current dictionary.
    /// </summary>
    public Dictionary<UnitId, ControllerUnit> UnitsById => Get<Dictionary<UnitId, ControllerUnit>>(Units, "_units");

    public string Status() {
        // TowerFills[i] is the bar of Towers[i], because AddTower appends to both lists together.
        string towers = string.Join(", ", Towers.Select((t, i) => $"{t.GetTowerId} hp {TowerFills[i].fillAmount:F2} {(t.GetIsAlive ? "alive" : "destroyed")}"));
        string units = string.Join(", ", UnitsById.Select(u => $"{u.Key} hp {u.Value.GetHP} {u.Value.transform.position}"));
        // The invariant culture keeps a point as the decimal separator for timeScale, volume and
        // every other float, whatever the machine's culture.
        return string.Create(CultureInfo.InvariantCulture,
            $"timeScale {Time.timeScale} | music {BackGround.clip?.name} {BackGround.volume:F2} | {towers} | units: {units}");
    }

    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

    /// <summary>
    /// These flags search the runtime type's instance fields, but a private field declared in a
    /// base class is not found and gives null.
    /// </summary>
    static FieldInfo Field(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>
    /// The parent is set first and the position after, so position is a world position. For
    /// example, the turret asked for at (0, 2.5, 35) under tower 1 ends up at local (0, 2.5, 0).
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 position) {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        gameObject.transform.position = position;
        return gameObject;
    }

    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    /// <summary>
    /// The box runs from y 0 to 3 above the tower's base (centre 1.5, height 3), and the hp bar
    /// sits at 4, one above its top.
    /// </summary>
    void AddTower(TowerId id, Transform parent, Vector3 position, BulletTower bullet) {
        GameObject tower = Make(id.ToString(), parent, position);
        tower.layer = TowerLayer;
        BoxCollider box = tower.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1.5f, 0);
        box.size = new Vector3(2, 3, 2);

        ControllerTower controller = tower.AddComponent<ControllerTower>();
        Set(controller, "_towerId", id);
        Image fill = HpBar(tower.transform, 4);
        Set(controller, "_hpFill", fill);
        Towers.Add(controller);
        TowerFills.Add(fill);

        BulletPool pool = tower.AddComponent<BulletPool>();
        Set(pool, "_prefab", bullet);
        Transform turret = Make("Turret", tower.transform, position + new Vector3(0, 2.5f, 0)).transform;
        TowerTargetFinder finder = tower.AddComponent<TowerTargetFinder>();
        Set(finder, "_targetLayer", (LayerMask)(1 << UnitLayer));
        Set(finder, "_turret", turret);
        Set(finder, "_bulletStartPosition", Make("BulletStart", turret, position + new Vector3(0, 2.5f, 1)).transform);
        Set(finder, "_radiusImage", Make("Radius", tower.transform, position).AddComponent<Image>());
        Set(finder, "_bulletPool", pool);
    }

    /// <summary>
    /// Builds the unit template handed to UnitSpawner. Its collider spans y 0 to 2 and its hp bar
    /// sits at 2.5.
    /// </summary>
    static ControllerUnit MakeUnit(Transform prefabs) {
        GameObject unit = Make("Unit", prefabs, Vector3.zero);
        unit.layer = UnitLayer;
        BoxCollider box = unit.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1, 0);
        box.size = new Vector3(1, 2, 1);
        NavMeshAgent agent = unit.AddComponent<NavMeshAgent>();
        AnimatorControllerUnit animator = unit.AddComponent<AnimatorControllerUnit>();
        Set(animator, "_animator", unit.AddComponent<Animator>());

        ControllerUnit controller = unit.AddComponent<ControllerUnit>();
        Set(controller, "_agent", agent);
        Set(controller, "_animator", animator);
        Set(controller, "_effect", unit.AddComponent<ParticleSystem>());
        Set(controller, "_shootPoint", Make("ShootPoint", unit.transform, new Vector3(0, 1, 0.5f)).transform);
        Set(controller, "_towerLayer", (LayerMask)(1 << TowerLayer));
        Set(controller, "_hpImageFill", HpBar(unit.transform, 2.5f));
        return controller;
    }

    /// <summary>
    /// The height is added to the parent's world position, so under the unit template at the origin
    /// the bar lands at (0, 2.5, 0).
    /// </summary>
    static Image HpBar(Transform parent, float height) {
        GameObject bar = Make("HP", parent, parent.position + new Vector3(0, height, 0));
        bar.AddComponent<LookAtCameraOnlyY>();
        return bar.AddComponent<Image>();
    }
}
