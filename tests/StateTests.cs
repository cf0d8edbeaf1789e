/*
 * Checks static state outside the scene: saving and loading player settings as JSON in
 * PlayerPrefs, which fields ResetPlayerData clears, the particle stop callback and event bus
 * routing. Parallel test runs are turned off for the whole assembly, since these tests and
 * SceneTests change the same static config, PlayerPrefs and engine.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StateTests
{
    [Fact]
    public void SettingsAreSavedAndLoadedAsJson() {
        PlayerPrefs.DeleteAll();
        ConfigDynamic.PlayerData = new PlayerData { volumeMusic = 0.3f };
        // With no save present, loading keeps the in-memory value 0.3.
        ManagerSave.LoadDataPlayerAsync();
        Assert.Equal(0.3f, ConfigDynamic.PlayerData.volumeMusic);

        ManagerSave.SaveDataPlayerAsync();
        // Saving writes JSON under the SaveDataPlayer key, which a later load reads back into a
        // fresh PlayerData.
        Assert.Contains("\"volumeMusic\":0.3", PlayerPrefs.GetString("SaveDataPlayer"));
        ConfigDynamic.PlayerData = new PlayerData();
        ManagerSave.LoadDataPlayerAsync();
        Assert.Equal(0.3f, ConfigDynamic.PlayerData.volumeMusic);

        // Malformed JSON leaves the current PlayerData instance in place.
        PlayerPrefs.SetString("SaveDataPlayer", "{not json");
        PlayerData current = ConfigDynamic.PlayerData;
        ManagerSave.LoadDataPlayerAsync();
        Assert.Same(current, ConfigDynamic.PlayerData);
        // A fresh PlayerData is put back so later tests do not start with 0.3.
        ConfigDynamic.PlayerData = new PlayerData();
    }

    [Fact]
    public void ResetClearsOnlyTheSessionFlags() {
        PlayerData data = ConfigDynamic.PlayerData;
        ConfigDynamic.PlayerID = "player";
        ConfigDynamic.IsGamePause = ConfigDynamic.IsGameOver = true;
        ConfigDynamic.ResetPlayerData();
        Assert.False(ConfigDynamic.IsGamePause);
        Assert.False(ConfigDynamic.IsGameOver);
        Assert.Same(data, ConfigDynamic.PlayerData);
        Assert.Equal("player", ConfigDynamic.PlayerID);
    }

    [Fact]
    public void ParticleStopCallsOnStopped() {
        var gameObject = new GameObject("Effect");
        ParticleSystem particle = gameObject.AddComponent<ParticleSystem>();
        bool stopped = false;
        gameObject.AddComponent<ParticleCallback>().OnStopped = () => stopped = true;
        particle.Stop();
        Assert.True(stopped);
        // Clears the engine so the test object does not linger into other tests.
        Engine.Clear();
    }

    [Fact]
    public void EventBusRoutesByPublishedTypeUntilUnsubscribed() {
        var sounds = new List<SoundEvent>();
        var games = new List<GameEvent>();
        void OnSound(SoundEvent e) => sounds.Add(e);
        void OnGame(GameEvent e) => games.Add(e);
        EventBus.Subscribe<SoundEvent>(OnSound);
        EventBus.Subscribe<GameEvent>(OnGame);

        var jump = new SoundEvent(TypeAudio.PlayerJump);
        EventBus.Publish(jump);
        // Delivery follows the static type at Publish: a SoundEvent published as GameEvent reaches
        // only the GameEvent handler, and the jump reaches only the SoundEvent handler.
        GameEvent asBase = new SoundEvent(TypeAudio.BackGroung);
        EventBus.Publish(asBase);
        Assert.Equal(new[] { jump }, sounds);
        Assert.Equal(new[] { asBase }, games);

        EventBus.Unsubscribe<SoundEvent>(OnSound);
        EventBus.Unsubscribe<GameEvent>(OnGame);
        // After both handlers unsubscribe, publishing again adds nothing.
        EventBus.Publish(jump);
        Assert.Single(sounds);
    }
}
