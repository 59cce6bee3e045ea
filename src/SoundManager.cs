/*
 * Singleton that owns every game sound as a child AudioSource per clip, split into effect and
 * background-music dictionaries. Common sounds are loaded once and kept, while each import method
 * replaces the scene set after clearSound destroys the old one. Clips whose names start with bgm_
 * become music and the rest become effects, and per-clip volumes come from the VolumeSetup preset
 * if it was read first. Playback lookups try the common dictionaries before the scene ones.
 * Delayed effects wait in a list that a coroutine started in Start counts down each frame, and the
 * sfx and bgm switches persist through PlayerPrefs.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SoundManager : Singleton<SoundManager>
{
    /// <summary>
    /// A queued effect; _time holds the seconds still to wait and is decremented by
    /// PlaySoundDelayCheck.
    /// </summary>
    private class DelaySound
    {
        public string _name;
        public bool _repeat;
        public float _time;
        public DelaySound(string name, bool repeat, float time)
        {
            _name = name;
            _repeat = repeat;
            _time = time;
        }
    }

    /// <summary>
    /// Default volumes, used when the preset has no entry for a clip name.
    /// </summary>
    private const float bgmVolume = 0.6f;
    private const float sfxVolume = 0.7f;

    public AudioSource currentBGM;
    public bool sfxEnable;
    public bool bgmEnable;

    // volume name , value
    private Dictionary<string, float> volumePreset = new Dictionary<string, float>();

    // soundID , soundSource
    private Dictionary<string, AudioSource> commonSoundsources = new Dictionary<string, AudioSource>();
    /// <summary>
    /// Common sources survive clearSound, while soundSources and bgmSources are destroyed and
    /// refilled for each scene.
    /// </summary>
    private Dictionary<string, AudioSource> commonBgmSources = new Dictionary<string, AudioSource>();
    private Dictionary<string, AudioSource> soundSources = new Dictionary<string, AudioSource>();
    private Dictionary<string, AudioSource> bgmSources = new Dictionary<string, AudioSource>();
    /// <summary>
    /// Delayed effect requests, counted down in order by PlaySoundDelayCheck and emptied by
    /// StopAllSound.
    /// </summary>
    private List<DelaySound> lstDelaySounds = new List<DelaySound>();

    /// <summary>
    /// Both switches default to on when PlayerPrefs has no stored value.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        sfxEnable = PlayerPrefs.GetInt("sfx", 1) == 1 ? true : false;
        bgmEnable = PlayerPrefs.GetInt("bgm", 1) == 1 ? true : false;
    }
    void Start()
    {
        StartCoroutine(PlaySoundDelayCheck());
    }

    //볼륨프리셋 읽기
    public void readVolumePreset()
    {
        // Loads only once. Each line of the form name = value, with all spaces removed, adds one
        // entry; for example, a line bgm_title = 0.4 stores bgm_title with 0.4. Lines with no '='
        // or more than one, and values that fail to parse, are skipped, while a repeated name
        // throws from Dictionary.Add.
        if (volumePreset.Count > 0)
            return;

        // The importers read the preset when they create sources, so this must run before them for
        // its values to apply.
        var txtAssets = Resources.Load<TextAsset>("VolumeSetup");
        string temp = txtAssets.text;

        string[] lines = temp.Split('\n');

        foreach (string str in lines)
        {
            if (str.Contains('='))
            {
                string line = str.Replace(" ", string.Empty);

                string[] s = line.Split('=');
                if (s.Length != 2)
                    continue;

                float volume = 1f;// for safty

                try
                {
                    volume = float.Parse(s[1]);
                }
                catch
                {
                    Debug.Log("continue occur");
                    continue;
                }

                volumePreset.Add(s[0], volume);
            }
        }
    }

    //사운드 관련

    public void importCommonSound()
    {
        // Common sounds load only while the common effect dictionary is empty, so later scene
        // changes reuse them.
        if (commonSoundsources.Count == 0)
        {
            importSounds("sound/common/", commonBgmSources, commonSoundsources, bgmVolume, sfxVolume);
        }
    }
    /// <summary>
    /// Scene import order: destroy the previous scene set, make sure the commons are loaded, then
    /// load this scene's folder.
    /// </summary>
    public void importingEpisodeSound()
    {
        clearSound();

        importCommonSound();
        importSounds("sound/episode/", bgmSources, soundSources, bgmVolume, sfxVolume);
    }

    public void importIngameSound()
    {
        clearSound();
        importCommonSound();
        // With local assets the synchronous loader runs. Otherwise clips arrive through
        // asynchronous bundle loading, so ingame sounds cannot be played until their callbacks
        // have run.
        if (BTBuildHelper.b_UsingLocalAsset)
        {
            importSounds("sound/ingame/", bgmSources, soundSources, bgmVolume, sfxVolume);
        }
        else
        {
            importSoundsAsync("sound/ingame/", bgmSources, soundSources, bgmVolume, sfxVolume);
        }
    }
    public void importCharacterSceneSound()
    {
        clearSound();

        importCommonSound();
        importSounds("sound/character/", bgmSources, soundSources, bgmVolume, sfxVolume);
    }
    public void importChallengeSceneSound()
    {
        clearSound();
        importCommonSound();
        importSounds("sound/challenge/", bgmSources, soundSources, bgmVolume, sfxVolume);
    }
    /// <summary>
    /// The title scene loads straight from Resources into the scene dictionaries, sorted by folder
    /// rather than by name prefix, and skips the common set.
    /// </summary>
    public void importTitleScene()
    {
        clearSound();
        importSoundsNoneAB("ForTitleScene/sound/title/fx", soundSources, sfxVolume);
        importSoundsNoneAB("ForTitleScene/sound/title/bgm", bgmSources, bgmVolume);
    }

    /// <summary>
    /// The choice is persisted. Turning effects off also stops playing effects and drops queued
    /// delays through StopAllSound.
    /// </summary>
    public void setSfxEnable(bool enable)
    {
        sfxEnable = enable;
        PlayerPrefs.SetInt("sfx", sfxEnable ? 1 : 0);
        if (!sfxEnable)
        {
            StopAllSound();
        }
    }

    /// <summary>
    /// Persisted like the effect switch. Turning music off stops the current track but keeps it as
    /// currentBGM.
    /// </summary>
    public void setBgmEnable(bool enable)
    {
        bgmEnable = enable;
        PlayerPrefs.SetInt("bgm", bgmEnable ? 1 : 0);

        if (!bgmEnable)
        {
            StopBGM();
        }
    }

    /// <summary>
    /// Only scene sources are destroyed and common ones stay. currentBGM is cleared because it may
    /// point to a destroyed source.
    /// </summary>
    public void clearSound()
    {
        StopAllSound();
        StopBGM();
        currentBGM = null;
        foreach (KeyValuePair<string, AudioSource> pair in soundSources)
        {
            Destroy(pair.Value.gameObject);
        }
        soundSources.Clear();
        foreach (KeyValuePair<string, AudioSource> pair in bgmSources)
        {
            Destroy(pair.Value.gameObject);
        }
        bgmSources.Clear();
    }
    /// <summary>
    /// In the bundle path, each loaded object is handled in its own callback, so the dictionaries
    /// fill after this method returns. The error callback only logs.
    /// </summary>
    private void importSoundsAsync(string path, Dictionary<string, AudioSource> bgmDict, Dictionary<string, AudioSource> soundDict, float _bgmVolume = bgmVolume, float _soundVolume = sfxVolume)
    {
        if (BTBuildHelper.b_UsingLocalAsset)
        {
            // For debug speed
            AudioClip[] sounds = ResourceManager.instance.LoadAll<AudioClip>(path);
            foreach (AudioClip clip in sounds)
            {
                bool bg = clip.name.StartsWith("bgm_");
                GameObject soundObject = new GameObject();
                AudioSource source = soundObject.AddComponent<AudioSource>();
                float volume;
                var success = volumePreset.TryGetValue(clip.name, out volume);
                if (!success)
                {
                    volume = bgmVolume;
                    if (!bg)
                        volume = _soundVolume;
                }
                source.volume = volume;
                if (!bg)
                    source.priority = 255;

                source.clip = clip;
                soundObject.name = clip.name;
                soundObject.transform.SetParent(transform);

                if (!bg)
                    soundDict.Add(clip.name, source);
                else
                    bgmDict.Add(clip.name, source);
            }
        }
        else
        {
            ResourceManager.instance.LoadAsyncABAll(path, (Object obj) =>
            {
                AudioClip clip = (obj as AudioClip);
                bool bg = clip.name.StartsWith("bgm_");
                GameObject soundObject = new GameObject();
                AudioSource source = soundObject.AddComponent<AudioSource>();
                float volume;
                var success = volumePreset.TryGetValue(clip.name, out volume);
                if (!success)
                {
                    volume = bgmVolume;
                    if (!bg)
                        volume = _soundVolume;
                }
                source.volume = volume;
                if (!bg)
                    source.priority = 255;

                source.clip = clip;
                soundObject.name = clip.name;
                soundObject.transform.SetParent(transform);

                if (!bg)
                    soundDict.Add(clip.name, source);
                else
                    bgmDict.Add(clip.name, source);

                return;
            },
            () =>
            {
                Debug.Log("resource load error.");
                return;
            });

        }
    }
    /// <summary>
    /// Creates one child GameObject with an AudioSource per clip, named after the clip so PlayBGM's
    /// same-name check can compare against it. Volume is the preset entry for the clip name if
    /// present; otherwise bgm_ clips get 0.6 and the rest get _soundVolume (0.7 by default). A clip
    /// name already in the target dictionary throws from Dictionary.Add.
    /// </summary>
    private void importSounds(string path, Dictionary<string, AudioSource> bgmDict, Dictionary<string, AudioSource> soundDict, float _bgmVolume = bgmVolume, float _soundVolume = sfxVolume)
    {
        AudioClip[] sounds = ResourceManager.instance.LoadAll<AudioClip>(path);

        foreach (AudioClip clip in sounds)
        {
            bool bg = clip.name.StartsWith("bgm_");
            GameObject soundObject = new GameObject();
            AudioSource source = soundObject.AddComponent<AudioSource>();
            float volume;
            var success = volumePreset.TryGetValue(clip.name, out volume);
            if (!success)
            {
                volume = bgmVolume;
                if (!bg)
                    volume = _soundVolume;
            }
            source.volume = volume;
            // Effects get priority 255, near the low end of Unity's scale where 0 is most
            // important, so music keeps its voice when channels run out.
            if (!bg)
                source.priority = 255;

            source.clip = clip;
            soundObject.name = clip.name;
            soundObject.transform.SetParent(transform);

            if (!bg)
                soundDict.Add(clip.name, source);
            else
                bgmDict.Add(clip.name, source);
        }
    }
    /// <summary>
    /// Every clip goes into the one dictionary passed in. The name prefix affects only priority,
    /// and here it is checked as bgm without the underscore.
    /// </summary>
    private void importSoundsNoneAB(string path, Dictionary<string, AudioSource> dict, float volume = sfxVolume)
    {
        AudioClip[] sounds = Resources.LoadAll<AudioClip>(path);

        foreach (AudioClip clip in sounds)
        {
            GameObject soundObject = new GameObject();
            AudioSource source = soundObject.AddComponent<AudioSource>();
            float vol;
            var success = volumePreset.TryGetValue(clip.name, out vol);
            if (!success)
            {
                vol = volume;
            }
            source.volume = vol;
            if (!clip.name.StartsWith("bgm"))
                source.priority = 255;
            source.clip = clip;

            soundObject.name = clip.name;
            soundObject.transform.SetParent(transform);

            dict.Add(clip.name, source);
        }
        // Logs the folder path and the dictionary's total entry count after loading.
        Debug.Log(string.Format("{0} : count {1}", path, dict.Count));
    }

    /// <summary>
    /// Tries the common effects first, and falls back to the scene effects only when the common
    /// lookup reports the name missing.
    /// </summary>
    public void PlaySound(string name, bool repeat = false, float delay = 0f, bool allowOverlap = true)
    {
        bool result = PlaySound(commonSoundsources, name, repeat, delay, allowOverlap);

        if (!result)
        {
            PlaySound(soundSources, name, repeat, delay, allowOverlap);
        }
    }

    /// <summary>
    /// Returns false only when an immediate play finds no such name in target. An empty name,
    /// disabled effects and any delayed request all return true, which stops the caller's fallback.
    /// </summary>
    public bool PlaySound(Dictionary<string, AudioSource> target, string name, bool repeat = false, float delay = 0f, bool allowOverlap = true)
    {
        if (string.IsNullOrEmpty(name))
        {
            return true;
        }

        if (!sfxEnable)
        {
            return true;
        }

        if (delay > 0f)
        {
            // Without overlap, the first queued entry with the same name is dropped, and the scene
            // source of that name is stopped before the new delay is queued. The loop breaks right
            // after Remove, so the changed list is not iterated further.
            if (false == allowOverlap)
            {
                foreach (var item in lstDelaySounds)
                {
                    if (name == item._name)
                    {
                        lstDelaySounds.Remove(item);
                        AudioSource tmpSource = null;
                        if (soundSources.TryGetValue(name, out tmpSource))
                        {
                            tmpSource.Stop();
                            tmpSource.loop = false;
                        }
                        break;
                    }
                }
            }
            // Only the name is queued; when it comes due, the public overload looks it up again in
            // both dictionaries.
            lstDelaySounds.Add(new DelaySound(name, repeat, delay));
        }
        else
        {
            AudioSource source = null;
            if (target.TryGetValue(name, out source))
            {
                // Restarts from the beginning: a source that is already playing is stopped before
                // Play.
                if (source.isPlaying)
                    source.Stop();
                source.loop = repeat;
                source.Play();
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Also clears pending delays, so nothing queued starts after this; music is left playing.
    /// </summary>
    public void StopAllSound()
    {
        lstDelaySounds.Clear();
        foreach (KeyValuePair<string, AudioSource> pair in commonSoundsources)
        {
            pair.Value.Stop();
        }
        foreach (KeyValuePair<string, AudioSource> pair in soundSources)
        {
            pair.Value.Stop();
        }
    }

    /// <summary>
    /// The loop flag is reset to repeat only when the source was playing; a stopped source keeps
    /// its old setting.
    /// </summary>
    public void StopSound(string name, bool repeat = false)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        AudioSource source = null;
        if (commonSoundsources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                source.Stop();
                source.loop = repeat;
            }
        }
        else if (soundSources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                source.Stop();
                source.loop = repeat;
            }
        }
    }

    /// <summary>
    /// Only the first dictionary that holds the name is used, common before scene, and a source
    /// that is playing is left alone.
    /// </summary>
    public void ResumeSound(string name)
    {
        AudioSource source = null;
        if (commonSoundsources.TryGetValue(name, out source))
        {
            if (!source.isPlaying)
            {
                source.UnPause();
            }
        }
        else if (soundSources.TryGetValue(name, out source))
        {
            if (!source.isPlaying)
            {
                source.UnPause();
            }
        }
    }

    public void PauseSound(string name)
    {
        AudioSource source = null;
        if (commonSoundsources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                source.Pause();
            }
        }
        else if (soundSources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                source.Pause();
            }
        }
    }

    /// <summary>
    /// Checks all four dictionaries, music included, and returns true if any source with that name
    /// is playing.
    /// </summary>
    public bool IsPlayingSound(string name)
    {
        AudioSource source = null;

        if (commonSoundsources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                return true;
            }
        }
        if (soundSources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                return true;
            }
        }
        if (commonBgmSources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                return true;
            }
        }
        if (bgmSources.TryGetValue(name, out source))
        {
            if (source.isPlaying)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Runs for the component's lifetime. Each frame it decrements entries in order until one
    /// reaches zero, plays that one and ends the pass, so at most one delayed sound starts per
    /// frame and later entries miss that frame's decrement. For example, with delays 0.01 and 0.5
    /// and a 0.016 s frame, the first plays and the second stays at 0.5 until the next frame.
    /// </summary>
    IEnumerator PlaySoundDelayCheck()
    {
        while (true)
        {
            for (int i = 0; i < lstDelaySounds.Count; i++)
            {
                lstDelaySounds[i]._time -= Time.deltaTime;
                if (0f >= lstDelaySounds[i]._time)
                {

                    Debug.Log(lstDelaySounds[i]._name.ToString() + " play start!!!");
                    // Played through the public overload with no delay, so it goes straight to
                    // playback.
                    PlaySound(lstDelaySounds[i]._name, lstDelaySounds[i]._repeat);
                    lstDelaySounds.Remove(lstDelaySounds[i]);
                    break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Looks only in the effect dictionaries, so music names return null.
    /// </summary>
    public AudioClip GetClip(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        AudioSource source = null;

        if (commonSoundsources.TryGetValue(name, out source))
        {
            return source.clip;
        }

        if (soundSources.TryGetValue(name, out source))
        {
            return source.clip;
        }

        return null;
    }

    /// <summary>
    /// With ignoreSameName, a request for the track already set is ignored; the comparison uses the
    /// source GameObject's name, which the importers set to the clip name. An unknown name stops
    /// the current track and leaves currentBGM null.
    /// </summary>
    public void PlayBGM(string name, bool repeat = true, bool ignoreSameName = false)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (null != currentBGM && true == ignoreSameName && name == currentBGM.name)
        {
            return;
        }
        StopBGM();
        AudioSource source = null;
        if (commonBgmSources.TryGetValue(name, out source))
        {
            PlayBGM(source, repeat);
        }
        else if (bgmSources.TryGetValue(name, out source))
        {
            PlayBGM(source, repeat);
        }
        else
        {
            currentBGM = null;
        }
    }

    /// <summary>
    /// The source becomes currentBGM even when music is disabled, so a later parameterless PlayBGM
    /// can start it.
    /// </summary>
    public void PlayBGM(AudioSource source, bool repeat = true)
    {
        StopBGM();
        source.loop = repeat;

        currentBGM = source;
        if (bgmEnable)
        {
            source.Play();
        }
    }

    /// <summary>
    /// Plays whatever currentBGM holds without checking bgmEnable.
    /// </summary>
    public void PlayBGM()
    {
        if (null != currentBGM)
        {
            currentBGM.Play();
        }
    }

    public void StopBGM()
    {
        if (null != currentBGM)
        {
            currentBGM.Stop();
        }
    }
}
