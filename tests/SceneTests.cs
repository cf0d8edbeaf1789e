/*
 * Drives the loaded game scene through its UI buttons, the event bus and a stepped engine clock,
 * then checks units, tower slots, bullets, effects, music and HP bars. The constructor resets the
 * engine, time scale and shared static config before loading the scene, and Dispose clears the
 * engine again. Console output and errors go into a StringWriter so tests can assert on logged
 * messages. Private fields are read and written by name through GameScene.Get and GameScene.Set.
 * RunUntil advances time in 1/60 s frames until a condition holds or a time budget runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The jobs through the start's scene. Each test starts from a fresh scene, time scale and config.
/// </summary>
public class SceneTests : IDisposable
{
    readonly GameScene _scene;
    /// <summary>
    /// Collects everything written to Console.Out and Console.Error once the constructor redirects
    /// them; tests search it for messages such as the unit death line.
    /// </summary>
    readonly StringWriter _log = new();

    public SceneTests() {
        Engine.Clear();
        Time.timeScale = 1;
        // A new PlayerData is assigned before ResetPlayerData, since StateTests shows the reset
        // keeps the PlayerData instance and only clears the pause and game-over flags.
        ConfigDynamic.PlayerData = new PlayerData();
        ConfigDynamic.ResetPlayerData();
        // A small check radius lets a second create button spawn beside the first unit;
        // CreateButtonSpawnsAndReusesAUnit raises it to 100 to show a spawn being refused.
        ConfigDynamic.CheckRadius = 0.5f;
        Console.SetOut(_log);
        Console.SetError(_log);
        // The scene loads only after config and output redirection are set, so any start-up output
        // lands in _log.
        _scene = GameScene.Load();
    }

    public void Dispose() => Engine.Clear();

    ControllerTower Tower0 => _scene.Towers[0];
    ControllerUnit Unit(UnitId id) => _scene.UnitsById[id];
    /// <summary>
    /// Reads the tower's private _slots list by name, so tests count occupied slots directly rather
    /// than asking the tower.
    /// </summary>
    static List<TargetSlot> Slots(ControllerTower tower) => GameScene.Get<List<TargetSlot>>(tower, "_slots");
    static int Occupied(ControllerTower tower) => Slots(tower).Count(s => s.IsOccupied);
    /// <summary>
    /// A unit counts as at a slot when an occupied slot lies within 0.01 units of it, because 1e-4
    /// is compared with the squared distance.
    /// </summary>
    static bool AtSlot(ControllerUnit unit, ControllerTower tower) => Slots(tower).Any(s => s.IsOccupied && (s.position - unit.transform.position).sqrMagnitude < 1e-4f);

    /// <summary>
    /// Steps the engine in 1/60 s frames, at most seconds*60 of them, stopping early once done
    /// holds; the final assert fails the test if the budget ran out. For example, seconds 20 allows
    /// up to 1200 frames.
    /// </summary>
    static void RunUntil(Func<bool> done, float seconds) {
        for (int i = 0; i < seconds * 60 && !done(); i++)
            Engine.Run(1 / 60f);
        Assert.True(done());
    }

    [Fact]
    public void StartBringsUpTheScene() {
        // One simulated second lets start-up finish before the singletons are checked.
        Engine.Run(1);
        // Each instantiated copy must compare equal to null, which Unity's == reports for a
        // destroyed object; the counts below show only the original of each survives.
        foreach (Object single in new Object[] { ControllerGame.Instance, ManagerUnits.Instance, ManagerTowers.Instance })
            Assert.True(Object.Instantiate(single, (Transform)null) == null);
        Assert.Single(Object.FindObjectsOfType<ControllerGame>());
        Assert.Single(Object.FindObjectsOfType<ManagerUnits>());
        Assert.Single(Object.FindObjectsOfType<ManagerTowers>());
        Assert.Same(_scene.Units, ManagerUnits.Instance);

        // Every tower starts with eight free target slots.
        Assert.All(_scene.Towers, t => Assert.Equal(8, Slots(t).Count(s => !s.IsOccupied)));
        // The radius ring's scale is sampled before and after 0.1 s; a difference shows the ring
        // animates over time.
        Transform ring = GameScene.Get<Image>(Tower0.GetComponent<TowerTargetFinder>(), "_radiusImage").transform;
        float scale = ring.localScale.x;
        Engine.Run(0.1f);
        Assert.NotEqual(scale, ring.localScale.x);

        // Before any sound event, the background source plays the pause clip at the saved music
        // volume.
        Assert.Same(_scene.BackgroundPause, _scene.BackGround.clip);
        Assert.True(_scene.BackGround.isPlaying);
        Assert.Equal(ConfigDynamic.PlayerData.volumeMusic, _scene.BackGround.volume);
        // The hit-unit pool is reached through two private fields and must hold 10 prewarmed
        // effects.
        var pools = GameScene.Get<Dictionary<EffectType, EffectPoolData>>(_scene.Effects, "_map");
        Assert.Equal(10, GameScene.Get<Queue<PooledEffect>>(pools[EffectType.HitUnit].Pool, "_pool").Count);
    }

    [Fact]
    public void CreateButtonSpawnsAndReusesAUnit() {
        _scene.Click("creat1");
        ControllerUnit unit = Unit(UnitId.Unit0);
        Bounds area = _scene.SpawnArea.bounds;
        // The spawned unit must sit at the area's height (y offset 0) and inside its horizontal
        // extents.
        Vector3 offset = unit.transform.position - area.center;
        Assert.True(Math.Abs(offset.x) <= area.extents.x && Math.Abs(offset.z) <= area.extents.z && offset.y == 0);
        Assert.Equal(100, unit.GetHP);

        // After 30 damage, a second click on the same button returns the same instance with HP
        // back at 100 instead of spawning another.
        unit.TakeDamage(30);
        _scene.Click("creat1");
        Assert.Same(unit, Unit(UnitId.Unit0));
        Assert.Equal(100, unit.GetHP);

        // With CheckRadius 100 the second create is refused, so no Unit1 entry exists and only one
        // unit object is in the scene.
        ConfigDynamic.CheckRadius = 100;
        _scene.Click("creat2");
        Assert.False(_scene.UnitsById.ContainsKey(UnitId.Unit1));
        Assert.Single(Object.FindObjectsOfType<ControllerUnit>());
    }

    [Fact]
    public void AttackButtonSendsTheUnitToSwingAtTheTower() {
        // Attacking with a unit that was never created must not claim a slot.
        _scene.Click("attak2");
        Assert.Equal(0, Occupied(Tower0));

        _scene.Click("creat1");
        _scene.Click("attak1");
        ControllerUnit unit = Unit(UnitId.Unit0);
        // Waits up to 20 s for the tower fill to drop to 0.97 or less, then checks that the unit
        // is at a slot, faces the tower within 1 degree and that a pooled effect appeared within 2
        // units of the tower.
        RunUntil(() => _scene.TowerFills[0].fillAmount <= 0.97f, 20);
        Assert.True(AtSlot(unit, Tower0));
        Vector3 toTower = Tower0.transform.position - unit.transform.position;
        Assert.True(Vector3.Angle(unit.transform.forward, toTower) < 1);
        PooledEffect effect = Object.FindObjectsOfType<PooledEffect>().First();
        Assert.True((effect.transform.position - Tower0.transform.position).magnitude < 2);
    }

    [Fact]
    public void AttackAllSendsEveryUnit() {
        _scene.Click("creat1");
        _scene.Click("creat2");
        _scene.Click("attakAll");
        // Both units must reach a slot on the first tower within 10 s after attakAll.
        RunUntil(() => AtSlot(Unit(UnitId.Unit0), Tower0) && AtSlot(Unit(UnitId.Unit1), Tower0), 10);
    }

    [Fact]
    public void TimeScaleButtonsSpeedUpTheGame() {
        // Each timeScale button sets Time.timeScale to the number in its name; the loop leaves the
        // scale at 10.
        foreach (int scale in new[] { 1, 3, 5, 7, 10 }) {
            _scene.Click("timeScale" + scale);
            Assert.Equal(scale, Time.timeScale);
        }
        _scene.Click("creat1");
        _scene.Click("attak1");
        Vector3 start = Unit(UnitId.Unit0).transform.position;
        Engine.Run(0.25f);
        // Expected distance is 3.5 units per second times scale 10 times 0.25 s = 8.75 units,
        // checked to 2 decimal places, so movement must follow Time.timeScale.
        Assert.Equal(3.5f * 10 * 0.25f, (Unit(UnitId.Unit0).transform.position - start).magnitude, 2);
    }

    [Fact]
    public void TowerShootsTheUnitDown() {
        _scene.Click("creat1");
        _scene.Click("attak1");
        ControllerUnit unit = Unit(UnitId.Unit0);
        // The first hit takes 5 HP, and no second hit lands during the next 0.6 s.
        RunUntil(() => unit.GetHP < 100, 15);
        Assert.Equal(95, unit.GetHP);
        Engine.Run(0.6f);
        Assert.Equal(95, unit.GetHP);

        _scene.Click("timeScale10");
        // At time scale 10 the tower keeps firing until the log reports the death; the tower then
        // has no target and shows its radius ring again.
        RunUntil(() => _log.ToString().Contains("unit die"), 10);
        Assert.Equal(0, unit.GetHP);
        TowerTargetFinder finder = Tower0.GetComponent<TowerTargetFinder>();
        Assert.True(finder.GetTarget() == null);
        Assert.True(GameScene.Get<Image>(finder, "_radiusImage").gameObject.activeSelf);

        _scene.Click("timeScale1");
        _scene.Click("creat2");
        ControllerUnit second = Unit(UnitId.Unit1);
        // Unit1 is warped 4 units from the tower to draw a shot; destroying it while the bullet
        // flies must remove the bullet within one frame and leave the ring visible.
        second.GetComponent<NavMeshAgent>().Warp(Tower0.transform.position + new Vector3(0, 0, -4));
        RunUntil(() => Object.FindObjectsOfType<BulletTower>().Length == 1, 5);
        Object.Destroy(second.gameObject);
        Engine.Run(1 / 60f);
        Assert.Empty(Object.FindObjectsOfType<BulletTower>());
        Assert.True(GameScene.Get<Image>(finder, "_radiusImage").gameObject.activeSelf);
    }

    [Fact]
    public void BulletHurtsOnlyTheUnitItWasFiredAt() {
        _scene.Click("creat1");
        _scene.Click("creat2");
        ControllerUnit fired = Unit(UnitId.Unit0), other = Unit(UnitId.Unit1);
        // A bullet is fired at the first unit, which is then killed and moved far away while the
        // other unit is placed next to the tower and becomes its target.
        fired.GetComponent<NavMeshAgent>().Warp(Tower0.transform.position + new Vector3(0, 0, -4));
        RunUntil(() => Object.FindObjectsOfType<BulletTower>().Length == 1, 5);
        BulletTower bullet = Object.FindObjectsOfType<BulletTower>()[0];

        fired.TakeDamage(100);
        fired.GetComponent<NavMeshAgent>().Warp(new Vector3(0, 0, -60));
        other.GetComponent<NavMeshAgent>().Warp(Tower0.transform.position + new Vector3(0.5f, 0, 0));
        RunUntil(() => Tower0.GetComponent<TowerTargetFinder>().GetTarget() == other, 2);
        // The dead unit is put 1.5 units below the bullet; the bullet must switch off on the next
        // frame without touching the other unit's 100 HP.
        fired.transform.position = bullet.transform.position - Vector3.up * 1.5f;
        Engine.Run(1 / 60f);
        Assert.False(bullet.gameObject.activeSelf);
        Assert.Equal(100, other.GetHP);
    }

    [Fact]
    public void LeavingUnitFreesItsSlot() {
        _scene.Click("creat1");
        _scene.Click("creat2");
        _scene.Click("attak1");
        _scene.Click("attak2");
        // The repeated attak2 click does not take a second slot for the same unit, so two slots
        // are occupied.
        _scene.Click("attak2");
        Assert.Equal(2, Occupied(Tower0));
        // Killing Unit0 and waiting 1.1 s frees its slot, leaving one occupied.
        Unit(UnitId.Unit0).TakeDamage(100);
        Engine.Run(1.1f);
        Assert.Equal(1, Occupied(Tower0));
    }

    [Fact]
    public void DestroyCommandKillsTheUnit() {
        _scene.Click("creat1");
        _scene.Click("attak1");
        // A Destroy command published straight on the bus kills the unit at once, with no engine
        // step, and frees its slot.
        EventBus.Publish(new PlayerComandEvent(UnitId.Unit0, UnitAction.Destroy));
        Assert.Contains("unit die", _log.ToString());
        Assert.Equal(0, Occupied(Tower0));

        // A command for a unit that was never created only logs the message and leaves the single
        // unit registered.
        EventBus.Publish(new PlayerComandEvent(UnitId.Unit4, UnitAction.Ready));
        Assert.Contains("вы пытаетесь уничтожить не существующего юнита", _log.ToString());
        Assert.Single(_scene.UnitsById);
    }

    [Fact]
    public void UnitsDestroyTheFirstTowerThenMoveOnToTheNext() {
        ControllerTower tower1 = _scene.Towers[1];
        Engine.Run(1 / 60f);
        // 30 damage leaves the second tower standing at fill 0.7, and a later 70 destroys it, so a
        // tower holds 100.
        Assert.False(tower1.TryDestroy(30));
        Assert.Equal(0.7f, _scene.TowerFills[1].fillAmount, 4);

        foreach (string button in new[] { "creat1", "creat2", "creat3", "creat4", "creat5", "timeScale10", "attakAll" })
            _scene.Click(button);
        // All five units at time scale 10 get 40 s to bring down the first tower.
        RunUntil(() => !Tower0.GetIsAlive, 40);
        Assert.Equal(0, _scene.TowerFills[0].fillAmount);
        Assert.Equal(0, Occupied(Tower0));
        // The destruction message is checked after another 0.2 s of running.
        Engine.Run(0.2f);
        Assert.Contains("башня уничтожене Tower0", _log.ToString());

        // A second attakAll sends a surviving unit on to the next tower.
        _scene.Click("attakAll");
        ControllerUnit living = _scene.UnitsById.Values.First(u => u.GetHP > 0);
        RunUntil(() => AtSlot(living, tower1), 5);

        // Once tower1 is finished off, attacking again must leave no slot occupied on any tower.
        Assert.True(tower1.TryDestroy(70));
        _scene.Click("attakAll");
        Assert.All(_scene.Towers, t => Assert.Equal(0, Occupied(t)));
    }

    [Fact]
    public void EffectEventsPlayPooledEffects() {
        var position = new Vector3(1, 2, 3);
        // One HitUnit event shows a playing effect at the given position; after 5.1 s it is no
        // longer found among active objects.
        EventBus.Publish(new EffectEvent(position, EffectType.HitUnit));
        PooledEffect effect = Object.FindObjectsOfType<PooledEffect>().Single();
        Assert.Equal(position, effect.transform.position);
        Assert.True(effect.GetComponent<ParticleSystem>().isPlaying);
        Engine.Run(5.1f);
        Assert.Empty(Object.FindObjectsOfType<PooledEffect>());

        // Neither a HitUnit event built with the extra 1, false arguments nor a Coin event shows
        // any effect.
        EventBus.Publish(new EffectEvent(position, EffectType.HitUnit, 1, false));
        EventBus.Publish(new EffectEvent(position, EffectType.Coin));
        Assert.Empty(Object.FindObjectsOfType<PooledEffect>());

        // Eleven requests against ten prewarmed effects still all appear, so the pool supplies
        // more than its initial size.
        for (int i = 0; i < 11; i++)
            EventBus.Publish(new EffectEvent(position, EffectType.HitUnit));
        Assert.Equal(11, Object.FindObjectsOfType<PooledEffect>().Length);

        // The object stays inactive until the private _effects list holds the same entry twice, so
        // the pool reads that list when switched on and logs the duplicate type.
        var duplicate = new GameObject("Duplicates");
        duplicate.SetActive(false);
        var entry = new EffectPoolData { Type = EffectType.Coin, Prefab = effect, InitialSize = 1 };
        GameScene.Set(duplicate.AddComponent<ControllerEffectsPool>(), "_effects", new List<EffectPoolData> { entry, entry });
        duplicate.SetActive(true);
        Assert.Contains("Duplicate EffectType: Coin", _log.ToString());
    }

    [Fact]
    public void MusicAndSoundFollowTheirEvents() {
        Engine.Run(1);
        ConfigDynamic.PlayerData.volumeMusic = 0.8f;
        // A BackGroung sound event switches to the main clip, which after 0.5 s plays at the
        // volume set just before.
        EventBus.Publish(new SoundEvent(TypeAudio.BackGroung));
        Engine.Run(0.5f);
        Assert.Same(_scene.BackgroundMain, _scene.BackGround.clip);
        Assert.Equal(0.8f, _scene.BackGround.volume);

        // Asking for the clip already playing keeps the volume at 0.8.
        _scene.Music.ChangeBackgroundMusic(_scene.BackgroundMain);
        Engine.Run(0.1f);
        Assert.Equal(0.8f, _scene.BackGround.volume);

        // The jump sound starts at once at the saved sound volume.
        EventBus.Publish(new SoundEvent(TypeAudio.PlayerJump));
        Assert.True(_scene.Jump.isPlaying);
        Assert.Equal(ConfigDynamic.PlayerData.volumeSound, _scene.Jump.volume);

        // Fon(0) starts the first road clip; after the clip is swapped by hand, 1.6 s of running
        // does not bring a road clip back.
        _scene.Music.Fon(0);
        Assert.Same(_scene.RoadMusic[0], _scene.BackGround.clip);
        _scene.BackGround.clip = _scene.BackgroundMain;
        Engine.Run(1.6f);
        Assert.Same(_scene.BackgroundMain, _scene.BackGround.clip);

        // Fon(1) starts the second road clip; after the same swap and 1.6 s, a road clip is
        // playing again.
        _scene.Music.Fon(1);
        Assert.Same(_scene.RoadMusic[1], _scene.BackGround.clip);
        _scene.BackGround.clip = _scene.BackgroundMain;
        Engine.Run(1.6f);
        Assert.Contains(_scene.BackGround.clip, _scene.RoadMusic);
        Assert.True(_scene.BackGround.isPlaying);
    }

    [Fact]
    public void HpBarsFaceTheCamera() {
        _scene.Click("creat1");
        Transform unitBar = GameScene.Get<Image>(Unit(UnitId.Unit0), "_hpImageFill").transform;
        // The private _isUpdateRotate flag is turned on so the unit bar rotates toward the camera
        // as frames run.
        GameScene.Set(unitBar.GetComponent<LookAtCameraOnlyY>(), "_isUpdateRotate", true);
        Unit(UnitId.Unit0).GetComponent<NavMeshAgent>().Warp(new Vector3(7, 0, -20));
        Engine.Run(1 / 60f);
        foreach (Transform bar in new[] { _scene.TowerFills[1].transform, unitBar }) {
            Vector3 direction = bar.position - Camera.main.transform.position;
            // Zeroing x and keeping only the yaw means each bar must match a pure Y rotation
            // toward the camera within 0.01 degrees.
            direction.x = 0;
            Quaternion yawOnly = Quaternion.Euler(0, Quaternion.LookRotation(direction).eulerAngles.y, 0);
            Assert.True(Quaternion.Angle(bar.rotation, yawOnly) < 0.01f);
        }
        // At this warped position the unit bar's yaw is 180 degrees.
        Assert.Equal(180, unitBar.eulerAngles.y, 2);
    }

    [Fact]
    public void DropdownSampleShowsTheValuesOrTheError() {
        var gameObject = new GameObject("Dropdowns");
        DropdownSample sample = gameObject.AddComponent<DropdownSample>();
        TextMeshProUGUI text = gameObject.AddComponent<TextMeshProUGUI>();
        var dropdowns = new[] { new GameObject("Plain").AddComponent<TMP_Dropdown>(), new GameObject("Placeholder").AddComponent<TMP_Dropdown>() };
        // The sample's three private fields are set by name; dropdown values 2 and 1 appear joined
        // as "2 - 1".
        GameScene.Set(sample, "text", text);
        GameScene.Set(sample, "dropdownWithoutPlaceholder", dropdowns[0]);
        GameScene.Set(sample, "dropdownWithPlaceholder", dropdowns[1]);
        dropdowns[0].value = 2;
        dropdowns[1].value = 1;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", text.text);
        // A value of -1 on the placeholder dropdown counts as no selection and shows the error
        // text.
        dropdowns[1].value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
