/*
 * Plays background music and sound effects in response to SoundEvent on the bus. Background
 * changes go through ChangeBackgroundMusic, which fades the current track to silence, swaps the
 * clip and fades up to the saved music volume. Any fade still running is killed first, and asking
 * for the clip already set does nothing. Fon is a separate path: it switches to a road track at
 * once and, for a nonzero index, starts a coroutine that picks another random track after the
 * current clip ends. Volumes are read from ConfigDynamic.PlayerData.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ManagerMusikGame : MonoBehaviour
{
    [SerializeField] private AudioSource _backGround;
    [SerializeField] private AudioSource _playerJump;

    [SerializeField] private AudioClip _backgroundMain;
    [SerializeField] private AudioClip _backgroundPause;
    [SerializeField] private List<AudioClip> _backgroundRoadMusic = new ();
    private Coroutine _coroutine;

    private Tween _musicTween;


    private void OnEnable() {
        EventBus.Subscribe<SoundEvent>(PlaySound);
    }

    private void OnDisable() {
        EventBus.Unsubscribe<SoundEvent>(PlaySound);
    }

    private void Awake() {
        // Starts on the pause track.
        SetBackgroundPause();
    }

    private void PlaySound(SoundEvent obj) {
        // BackGroung switches to the main game track. Other tags play their mapped source, and
        // tags with no source are ignored.
        if (obj.SoundTag == TypeAudio.BackGroung) {
            SetBackgroundGame();
        }
        else {
            AudioSource source = GetSource(obj.SoundTag);
            if (source != null) {
                PlaySound(source);
            }
        }


    }

    private void PlaySound(AudioSource source) {
        source.volume = ConfigDynamic.PlayerData.volumeSound;
        source.Play();
    }




    #region Processors

    private void SetBackgroundPause() {
        ChangeBackgroundMusic(_backgroundPause);
    }

    private void SetBackgroundGame() {
        ChangeBackgroundMusic(_backgroundMain, 0.2f, true);
    }

    private void SetBackgroundRoad() {
        // Random.Range with int bounds excludes the maximum, so the index is 0 to Count-1. With an
        // empty list, index 0 is out of range.
        AudioClip next = _backgroundRoadMusic[Random.Range(0, _backgroundRoadMusic.Count)];
        ChangeBackgroundMusic(next, 0.2f, true);
    }

    public void ChangeBackgroundMusic(AudioClip newClip, float fadeTime = 0.2f, bool isPlayChangeZone = false) {
        // Comparing clips stops a repeated event from restarting the same track.
        if (_backGround.clip == newClip) {
            return;
        }

        // Killing the old tween prevents its pending OnComplete from switching to an older clip
        // after this call.
        _musicTween?.Kill();

        // fadeTime applies to each half, so 0.2 gives 0.4 seconds from the old track to full
        // volume on the new one.
        _musicTween = _backGround.DOFade(0, fadeTime).OnComplete(() =>
        {
            _backGround.clip = newClip;
            _backGround.Play();
            _musicTween = _backGround.DOFade(ConfigDynamic.PlayerData.volumeMusic, fadeTime);
        });
    }

    private AudioSource GetSource(TypeAudio soundTag) {
        if (soundTag == TypeAudio.PlayerJump) {
            return _playerJump;
        }

        return null;
    }

    private IEnumerator StartPlayFon() {
        yield return null;
        RandomFon();
        AudioListener.pause = false;

    }

    public void RandomFon() {
        Fon(Random.Range(0, _backgroundRoadMusic.Count));
    }

    private void ChangeFon(int numFon) {
        Fon(numFon);
    }

    public void Fon(int numberStage = 0) {
        // An out-of-range index keeps the current clip but still restarts playback.
        if (_backgroundRoadMusic.Count > numberStage) {
            _backGround.clip = _backgroundRoadMusic[numberStage];
        }

        if (_backGround.isPlaying) {
            _backGround.Stop();
        }

        _backGround.Play();


        if (_coroutine != null) {
            StopCoroutine(_coroutine);
        }

        // Index 0 plays without scheduling a follow-up, so the chain stops once RandomFon picks 0.
        if (numberStage != 0) {

            _coroutine = StartCoroutine(ChangeFonNext());
        }
    }

    private IEnumerator ChangeFonNext() {
        yield return new WaitForSeconds(0.5f);

        // The length is read after the half-second wait, so the next pick comes about the clip
        // length plus 0.5 seconds after Fon.
        float audioTime = _backGround.clip.length;

        yield return new WaitForSeconds(audioTime);

        RandomFon();
    }

    #endregion Processors

    #region EventReaction

    private void ChangeValueMusik() {
        _backGround.volume = ConfigDynamic.PlayerData.volumeMusic;
    }

    private void ChangeValueSound() {
        // Restarts the jump source so the new volume is heard at once.
        _playerJump.Stop();
        _playerJump.volume = ConfigDynamic.PlayerData.volumeSound;
        _playerJump.Play();
    }

    #endregion EventReaction
}
