/*
 * Holds static game state for the whole process: saved player settings, pause and game-over flags,
 * player identity strings and distances that towers read.
 */
using UnityEngine;

public static class ConfigDynamic
{ 
    public static PlayerData PlayerData = new();//сохраняется
    public static bool IsGamePause = false;
    public static bool IsGameOver = false;
    public static bool IsMobil = false;

    public static string Language = "ru";
    public static string PlayerID = "";
    public static string PlayerName = "";
    public static string PlayerUrlIcon = "";
    public static float CheckRadius = 0.5f;    
    public static float DistanceToAttackUnit = 5f;

    /// <summary>
    /// Clears only the pause and game-over flags; PlayerData and the other fields keep their
    /// values.
    /// </summary>
    public static void ResetPlayerData() {
        IsGameOver = false;
        IsGamePause = false;
    }

}
