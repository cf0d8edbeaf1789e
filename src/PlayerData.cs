/*
 * Player settings saved as JSON; the two volumes are applied as AudioSource volumes.
 */
using UnityEngine;


[System.Serializable]
public class PlayerData
{
    public float volumeMusic = 0.5f;
    public float volumeSound = 0.5f;
    public float sensativeView = 0.5f;
}
