/*
 * Keeps one persistent audio object that plays named sound effects and looped music. Awake reads
 * the on/off preferences, creates five effect sources and one music source, and preloads every
 * listed clip from Resources into two name-keyed dictionaries. Other scripts reach it through the
 * static instance. Effects rotate through the five sources, while music uses a single source that
 * Update fades frame by frame after fadeOutMusic.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {

  //reference variables
  protected AudioClip lastSoundPlayed;
  /// <summary>
  /// Counts Update frames since the last effect started; playSound uses it with lastSoundPlayed to
  /// drop quick repeats.
  /// </summary>
  protected int lastSoundTimer = 0;
  /// <summary>
  /// Next effect source to use, kept in 0..4 so the five sources are reused in turn.
  /// </summary>
  protected int indexSound = 0;
  protected AudioSource musicAudioSource;
  private float musicCurrentVolume = 1;
  private bool musicFadingOut = false;
  public bool musicIsPlaying = false;

  public int musicEnabled = 1;
  public int sfxEnabled = 1;

  public Dictionary<string, AudioClip> musics = new Dictionary<string, AudioClip>();
  public Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();

  private string[] musicList = new string[] { "gopogo_title", "gopogo_endless", "gopogo_normal" };
  private string[] soundList = new string[] { "reset_data", "intro_throw_pogo", "character_unlock", "level_unlock",
                                              "new_character", "click", "gopogo_jingle_fail", "gopogo_jingle_win", "bounce", "pogo_hit",
                                              "pogo_hit_soft", "ralnozo_sound", "score_inc", "crumble", "chain", "crash", "rope_break",
                                              "pickup_life", "coin", "transition", "death", "zap", "steam", "spring", "flying_explode",
                                              "walker_stomp", "stomp_friend", "danger" };

  protected AudioSource[] audioSources = new AudioSource[5];

  public static SoundManager instance;
  void Awake() {
    // Only the first instance initialises and registers itself; a later copy returns here without
    // loading anything.
    if (instance) return;

    // A missing key leaves the channel enabled; a stored 0 turns it off.
    if (!PlayerPrefs.HasKey("music enabled")) {
      musicEnabled = 1;
    }
    else {
      musicEnabled = PlayerPrefs.GetInt("music enabled");
    }

    if (!PlayerPrefs.HasKey("sfx enabled")) {
      sfxEnabled = 1;
    }
    else {
      sfxEnabled = PlayerPrefs.GetInt("sfx enabled");
    }

    instance = this;

    for (int i = 0; i < 5; i++) {
      audioSources[i] = gameObject.AddComponent<AudioSource>(); 
    }

    musicAudioSource = gameObject.AddComponent<AudioSource>();

    for (int i = 0; i < musicList.Length; i++) {
      // Clips are loaded by folder plus name, so every listed name must match a clip under music/
      // or sfx/ in Resources.
      musics.Add(musicList[i], Resources.Load("music/" + musicList[i]) as AudioClip);
    }

    for (int i = 0; i < soundList.Length; i++) {
      sounds.Add(soundList[i], Resources.Load("sfx/" + soundList[i]) as AudioClip);
    }

    DontDestroyOnLoad(gameObject);
  }

  void Update() {
    lastSoundTimer++;

    if (musicFadingOut) {
      // At 0.08 per frame, a fade from full volume passes zero on the 13th frame (1 − 13 × 0.08 =
      // −0.04).
      musicCurrentVolume -= 0.08f;
      if (musicCurrentVolume <= 0) {
        // stopMusic resets the volume to 0, so the next line writes 0 instead of a negative value.
        stopMusic();
      }
      musicAudioSource.volume = musicCurrentVolume;
    }
  }

  public void playSound(string clipName, float v = 0.8f, bool loop = false) {
    if (sfxEnabled == 0) return;

    // A name missing from soundList throws here from the dictionary lookup.
    AudioClip clip = sounds[clipName];
    // The same clip requested again within 8 frames is skipped, so a burst of identical triggers
    // plays once.
    if (clip == lastSoundPlayed && lastSoundTimer < 8) {
      return;
    }

    audioSources[indexSound].volume = v;
    audioSources[indexSound].clip = clip;

    audioSources[indexSound].loop = loop;

    audioSources[indexSound].Play();
    lastSoundPlayed = clip;
    lastSoundTimer = 0;
    // After source 4 the index wraps to 0, so a sixth effect replaces whatever the first source
    // was playing.
    indexSound++;
    indexSound = indexSound % 5;
  }

  /// <summary>
  /// Stops and clears every effect source holding this clip, including looped ones.
  /// </summary>
  public void stopSound(AudioClip clip) {
    for (int i = 0; i < 5; i++) {
      if (audioSources[i].clip == clip) {
        audioSources[i].Stop();
        audioSources[i].clip = null;
      }
    }
  }

  public bool playMusic(string musicName, float v = 1, float startTime = 0) {
    if (musicEnabled == 0) return false;

    AudioClip musicNewClip = musics[musicName];
    // A request for the clip already playing is ignored unless a fade is under way; then the clip
    // restarts at volume v and the fade is cancelled.
    if (!musicFadingOut && musicIsPlaying && musicNewClip == musicAudioSource.clip) {
      return false;
    }

    musicCurrentVolume = v;
    musicAudioSource.clip = musicNewClip;
    musicAudioSource.volume = musicCurrentVolume;
    musicAudioSource.loop = true;
    if (startTime > 0) {
      musicAudioSource.time = startTime;
    }
    musicAudioSource.Play();

    musicIsPlaying = true;
    musicFadingOut = false;

    return true;
  }

  /// <summary>
  /// Silences music by setting the volume to 0 and clearing the flags; the source itself is not
  /// stopped.
  /// </summary>
  public void stopMusic() {
    if (musicEnabled == 0) return;

    musicCurrentVolume = 0;
    musicFadingOut = false;
    musicIsPlaying = false;
    musicAudioSource.volume = musicCurrentVolume;
  }

  /// <summary>
  /// Only starts the fade; Update lowers the volume each frame and calls stopMusic at zero. Returns
  /// false when music is disabled or not playing.
  /// </summary>
  public bool fadeOutMusic() {
    if (musicEnabled == 0) return false;

    if (!musicIsPlaying) return false;
    if (!musicFadingOut) {
      musicFadingOut = true;
    }
    
    return true;
  }
}
