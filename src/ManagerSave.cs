/*
 * Saves ConfigDynamic.PlayerData as JSON in PlayerPrefs under one fixed key and loads it back.
 * Both calls run synchronously.
 */
using UnityEngine;

public class ManagerSave
{
    #region Save/Load Data

    static readonly string _keySaveDataPlayer = "SaveDataPlayer";
    public static void SaveDataPlayerAsync() {
        var data = JsonUtility.ToJson(ConfigDynamic.PlayerData, false);
        PlayerPrefs.SetString(_keySaveDataPlayer, data);
    }

    public static void LoadDataPlayerAsync() {
        // If there is no saved entry, or parsing throws, the current PlayerData is kept.
        if (!PlayerPrefs.HasKey(_keySaveDataPlayer)) {
            return;
        }
        try {
            ConfigDynamic.PlayerData = JsonUtility.FromJson<PlayerData>(PlayerPrefs.GetString(_keySaveDataPlayer));

        }
        catch {
        }
    }

    #endregion Save/Load Data
}
