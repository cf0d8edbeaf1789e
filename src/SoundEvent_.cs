/*
 * Asks ManagerMusikGame to play a sound by tag; Level is carried but not read there.
 */
using UnityEngine;

public class SoundEvent : GameEvent
{
    public TypeAudio SoundTag;
    public int Level;
    public SoundEvent(TypeAudio soundTag, int level = 0) : base("Sound") {
        SoundTag = soundTag;
        Level = level;
    }
}
public enum TypeAudio
{
    BackGroung,
    PlayerJump
}
