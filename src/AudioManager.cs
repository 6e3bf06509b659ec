/*
 * Plays the game's background music, race-end stings, per-player horn sounds and controller-routed
 * effects, and drives an audio mixer's volumes and snapshots. Music crossfades between two
 * sources: PlayMusicClip flips which one is active and loads the new clip, then every Update moves
 * the active source's volume toward 1 and the other's toward 0 at a shared speed. Scene loads, UI
 * state changes, pause, race events and platform overlays each call into this flow to pick a clip
 * or snapshot. Volume settings map a 0..1 user value through a curve onto -80 dB up to a
 * configured maximum. Horn playback is polled each frame from player input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Manager;
using com.branevia.retroracers.model.item.game.extras;
using Branevia.UI.Base;
using Branevia.Sound;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input;
using System;

public class AudioManager : MonoBehaviour
{
    // Unity audio sources
    public AudioSource SourceA;
    /// <summary>
    /// Second music source; whichever of SourceA or SourceB is not active fades to silence while
    /// the other fades in.
    /// </summary>
    public AudioSource SourceB;
    public AudioSource ExtraSource;
    public UnityEngine.Audio.AudioMixer Mixer;

    // Private Audio sources
    private int _sourceIndex = 0;
    /// <summary>
    /// The active music source; flipping _sourceIndex between 0 and 1 swaps which source the
    /// crossfade fades in.
    /// </summary>
    private AudioSource _source { get { return _sourceIndex == 0 ? SourceA : SourceB; } }

    //Volume curves
    [Header("Volume Curves")]
    public AnimationCurve MusicVolume;
    /// <summary>
    /// Maps a 0..1 setting to a 0..1 blend between -80 dB and MaxSFXVolume.
    /// </summary>
    public AnimationCurve SFXVolume;
    public float MaxMusicVolume;
    public float MaxSFXVolume;

    //Curb sounds
    [Header("Curb Sounds")]
    public List<AudioClip> CurbSounds;


    //Music
    [Header("Game Music")]
    public List<AudioClip> Music;
    public AudioClip ClassicTune;
    public RaceEndAudioStruct RaceEndAudioConfigs;
    [Header("Misc")]
    public float LeftPan = -1f;
    public float RightPan = 1f;

    [Header("Forced Music")]
    public float ForcedMusicTransitionTime = 0.5f;
    public float FadeOutDuration = 1f;
    public float FadeInDuration = 0.5f;

    /// <summary>
    /// Serialized list of UI states that force a music clip; Awake copies it into the dictionary
    /// below for lookup by state name.
    /// </summary>
    [SerializeField]
    private List<ForceMusicPair> m_forcedMusic;
    private Dictionary<string, ForceMusicPair> m_forcedMusicDictionary;

    // Mixer Groups
    [Header("Mixer Groups")]
    public UnityEngine.Audio.AudioMixerGroup MotorGroup;
    public UnityEngine.Audio.AudioMixerGroup TerrainGroup;
    /// <summary>
    /// Single live instance; the static helpers do nothing while it is null.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    // Mixer Snapshots
    [Header("Mixer Snapshots")]
    public UnityEngine.Audio.AudioMixerSnapshot TitleSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot MapSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot CreditsSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot EasterEggSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot CongratulationsSnapshot;

    public UnityEngine.Audio.AudioMixerSnapshot PauseSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot ResultsSnapshot;
    public UnityEngine.Audio.AudioMixerSnapshot SoundOptionsSnapshot;

    public UnityEngine.Audio.AudioMixerSnapshot RaceSnapshot1Player;
    public UnityEngine.Audio.AudioMixerSnapshot RaceSnapshot2Players;
    public UnityEngine.Audio.AudioMixerSnapshot RaceSnapshot3Players;
    public UnityEngine.Audio.AudioMixerSnapshot RaceSnapshot4Players;

    //CarHonk
    [Header("Car Honk")]
    public AudioSource[] Honks;
    /// <summary>
    /// Horn volume as a function of seconds held; the default is a flat 1 for the first second and
    /// stays 1 beyond it, since curves clamp at their last key.
    /// </summary>
    public AnimationCurve HonkVolumeCurve = AnimationCurve.Linear(0, 1, 1, 1);
    const string MUSIC_VOLUME = "MasterMusicVolume";
    const string SFX_VOLUME = "MasterSFXVolume";

    //private
    private float _transitionSpeed;
    /// <summary>
    /// Playback time applied when a silent source is started in UpdateSourceVolume; set by
    /// PlayMusicClip.
    /// </summary>
    private float _offsetToSet;
    private float _raceEndLastTime;
    
    /// <summary>
    /// Race-end sting currently playing, used to decide whether a newer sting may cut it off.
    /// </summary>
    private PlayingSound _currentPlayingSting;
    /// <summary>
    /// Seconds at the end of the current sting during which a new sting is allowed to replace it.
    /// </summary>
    private float _currentPlayingBlockTime;

    [Header("Controller sound config")]
    public List<ControllerSoundData> _controllerSounds = new List<ControllerSoundData>();
    private bool _controllerSpeakerOn = false;
    /// <summary>
    /// Set while music is forced to -80 dB for a system overlay, so the level is restored only
    /// once.
    /// </summary>
    private bool _mutedMusicForSystemMusic = false;

    private bool ControllerSpeakerOn
    {
        get { return false; }
        set { _controllerSpeakerOn = value; }
    }

    /// <summary>
    /// Static entry points forward to the instance and silently skip when no AudioManager exists
    /// yet.
    /// </summary>
    public static void SetSFX(float volume)
    {
        if (Instance != null)
            Instance.InternalSetSfx(volume);
    }

    public static void SetMusic(float volume)
    {
        if (Instance != null)
            Instance.InternalSetMusic(volume);
    }

    public static void SetControllerSpeaker(bool value)
    {
        if (Instance != null)
            Instance.InternalSetControllerSpeaker(value);
    }

    /// <summary>
    /// Reusable sources for controller playback; Awake pre-fills it and PlayOnControllerRoutine
    /// takes from and returns to it.
    /// </summary>
    private List<AudioSource> _controllerSourcePool = new List<AudioSource>();
    private float[] _honkTimer;

    /// <summary>
    /// Creates a child object of this manager so the source survives scene loads with it.
    /// </summary>
    private AudioSource CreateControllerAudioSource()
    {
        AudioSource source = new GameObject("~ControllerAudioSource").AddComponent<AudioSource>();
        source.transform.parent = transform;

        return source;
    }

    /// <summary>
    /// Splits one sound between the screen and a controller: by default it plays only on screen at
    /// full volume; when the speaker flag is on, the first ControllerSoundData whose SoundGroups
    /// contains soundId supplies both volumes. Each side plays only above 0.01, and the started
    /// sources are appended to resultPlayingSounds when one is given.
    /// </summary>
    public static void PlaySoundOnController(string soundId, IUserId userId, bool repeat = false, List<AudioSource> resultPlayingSounds = null)
    {
        float volumeOnScreen = 1.0f;
        float volumeOnController = 0.0f;

        if (Instance.ControllerSpeakerOn)
        {
            for (int i = 0; i < Instance._controllerSounds.Count; i++)
            {
                ControllerSoundData controllerSoundData = Instance._controllerSounds[i];
                if (controllerSoundData.SoundGroups.Contains(soundId))
                {
                    volumeOnScreen = controllerSoundData.VolumeOnScreen;
                    volumeOnController = controllerSoundData.VolumeOnController;

                    break;
                }
            }
        }

        // Screen copy's volume is scaled after playback starts, so a configured 0.5 halves
        // whatever volume the sound group set.
        if (volumeOnScreen > 0.01f)
        {
            var playingSound = DoctorAudio.Play2D(soundId, repeat);
            playingSound.AudioSource.volume *= volumeOnScreen;
            if (resultPlayingSounds != null)
            {
                resultPlayingSounds.Add(playingSound.AudioSource);
            }
        }

        if (volumeOnController > 0.01f)
        {
            DoctorAudio.Play2D(soundId, repeat, (source) =>
            {
                Instance.StartCoroutine(Instance.PlayOnControllerRoutine(source, userId));
            });
            _lastControllerAudioSource.volume *= volumeOnController;

            if (resultPlayingSounds != null)
            {
                resultPlayingSounds.Add(_lastControllerAudioSource);
            }
        }
    }

    private static AudioSource _lastControllerAudioSource;

    /// <summary>
    /// Takes the oldest pooled source, or creates one if the pool is empty, copies the clip and
    /// playback settings from the screen source, and watches it each frame; once it stops, the
    /// source goes back into the pool.
    /// </summary>
    private IEnumerator PlayOnControllerRoutine(AudioSource source, IUserId userId)
    {
        AudioSource controllerSource;
        if (_controllerSourcePool.Count > 0)
        {
            controllerSource = _controllerSourcePool[0];
            _controllerSourcePool.RemoveAt(0);
        }
        else
        {
            controllerSource = CreateControllerAudioSource();
        }

        controllerSource.clip = source.clip;
        controllerSource.volume = source.volume;
        controllerSource.pitch = source.pitch;
        controllerSource.loop = source.loop;
        controllerSource.ignoreListenerPause = source.ignoreListenerPause;

        _lastControllerAudioSource = controllerSource;

        while(controllerSource.isPlaying)
        {
            // Pause holds playback and resumes at the same point instead of restarting.
            if (TimeManager.isPaused)
            {
                controllerSource.Pause();
                yield return new WaitUntil(() => !TimeManager.isPaused);
                controllerSource.UnPause();
            }

            // Leaving the race, turning the speaker off or starting a scene load ends controller
            // sound immediately.
            if (!StaticData.IsInRace || !ControllerSpeakerOn || LoadingManager.IsLoadingScene)
            {
                controllerSource.Stop();
            }

            yield return null;
        }

        _controllerSourcePool.Add(controllerSource);
    }

    public static void PlaySoundOnController(AudioSource source, IUserId userId)
    {
        source.Play();
    }

    public void SetResultsSnapshot()
    {
        ResultsSnapshot.TransitionTo(FadeInDuration);
    }

    /// <summary>
    /// Keeps the first instance and removes only this component from later duplicates; the kept
    /// object is unparented because DontDestroyOnLoad applies only to root objects.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
            transform.parent = null;
            DontDestroyOnLoad(transform);

            // Dictionary.Add throws if two entries share the same UiStateName; entries with an
            // empty name are skipped.
            m_forcedMusicDictionary = new Dictionary<string, ForceMusicPair>();
            for (int i = 0; i < m_forcedMusic.Count; i++)
            {
                ForceMusicPair pair = m_forcedMusic[i];
                if (!string.IsNullOrEmpty(pair.UiStateName))
                {
                    m_forcedMusicDictionary.Add(pair.UiStateName, pair);
                }
            }

            // One hold timer per horn source, indexed like Honks.
            _honkTimer = new float[Honks.Length];
            LoadingManager.Instance.OnLoadRaceEnded += OnLoadRaceEnded;

            // Pre-creates eight controller sources so early controller sounds need not allocate.
            for (int i = 0; i < 8; i++)
            {
                _controllerSourcePool.Add(CreateControllerAudioSource());
            }
            DoctorAudio.LogFailures = false;
        }
    }

    /// <summary>
    /// Assigns each racing player's horn clip once a race has loaded; Honks needs at least
    /// NumPlayers entries. Test mode skips it here and Start calls it directly.
    /// </summary>
    private void OnLoadRaceEnded()
    {
        if(RRApplication.Instance != null && RRApplication.Instance.IsTestMode)
        {
            return;
        }
        for (int i = 0; i < StaticData.NumPlayers; i++)
        {
            string playerCarId = StaticData.GameModeData.PlayerCars[i];
            var carModel = CarModelDataList.Instance.GetCarModelById(playerCarId);
            if (HasToUseSpecialHonk(i, playerCarId))
            {
                Honks[i].clip = GetSpecialHonk(carModel);
            }
            else
            {
                Honks[i].clip = carModel.HonkSound;
            }
        }
    }

    /// <summary>
    /// Only the car id "kombi" with color index 5 gets the special horn; every other combination
    /// uses the model's normal horn.
    /// </summary>
    private bool HasToUseSpecialHonk(int playerIndex, string carId)
    {
        int carColor = StaticData.GameModeData.PlayerCarColorIndex[playerIndex];

        if (carId == "kombi" && carColor == 5)
        {
            return true;
        }

        return false;
    }

    private AudioClip GetSpecialHonk(CarModel carModel)
    {
        return carModel.SpecialHonkSound;
    }

    /// <summary>
    /// Clears the singleton only if it points at this object, so a destroyed duplicate does not
    /// erase the live instance.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        
        if (RRApplication.Instance != null && RRApplication.Instance.Game != null)
        {
            RRApplication.Instance.Game.OnRaceFinished -= OnRaceFinished;
            RRApplication.Instance.Game.OnOutOfFuel -= OnOutOfFuel;
        }
    }

    /// <summary>
    /// Applies the saved SFX, music and controller speaker settings once the user profile is ready,
    /// waiting for it except in test mode. Clearing the handle at the end lets Update start it
    /// again if the profile later reports not ready.
    /// </summary>
    IEnumerator RefreshVolumes()
    {
        if(RRApplication.Instance == null || !RRApplication.Instance.IsTestMode)
        {
            yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);
        }

        InternalSetSfx(UserProfilePersistence.Instance.UserProfile.SFXVolume);
        InternalSetMusic(UserProfilePersistence.Instance.UserProfile.MusicVolume);
        _controllerSpeakerOn = UserProfilePersistence.Instance.UserProfile.ControllerSpeakerOn;

        _updateVolumesRoutine = null;
    }

    /// <summary>
    /// Registers pause and load callbacks, then sets up audio for the scene already loaded, since
    /// no load-finish callback fires for it.
    /// </summary>
    void Start()
    {
        TimeManager.AddPauseListener(OnPause);
        LoadingManager.AddListener(OnLoadStart, OnLoadFinish);
        _updateVolumesRoutine = StartCoroutine(RefreshVolumes());

        SetSnapshotFor(LoadingManager.Instance.CurrentLoadedScene);
        StartSceneMusic(LoadingManager.Instance.CurrentLoadedScene);

        if(RRApplication.Instance != null && RRApplication.Instance.IsTestMode)
        {
            OnLoadFinish();
            OnLoadRaceEnded();
        }
    }

    /// <summary>
    /// Linear fade on unscaled time so it also runs while the game is paused; with fadeTime 1, at
    /// 0.5 s the volume is half the starting value. A fadeTime of 0 skips the loop and stops at
    /// once.
    /// </summary>
    IEnumerator FadeOutRoutine(PlayingSound playingSound, float fadeTime)
    {
        float timer = 0f;
        float startVolume = playingSound.AudioSource.volume;
        while (timer < fadeTime)
        {
            playingSound.AudioSource.volume = startVolume * (1 - (timer/fadeTime));
            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        playingSound.Stop();
    }

    /// <summary>
    /// A sting still earlier than its clip length minus its block time is never interrupted; with a
    /// 6 s clip and a 2 s block time, a new sting is ignored until 4 s. After that the old sting
    /// fades out over FadeTime while the new one starts.
    /// </summary>
    private void PlayRaceEndSting(string soundGroup, float blockTime)
    {
        if (_currentPlayingSting.IsPlaying && _currentPlayingSting.AudioSource.time < _currentPlayingSting.AudioSource.clip.length - _currentPlayingBlockTime)
        {
            return;
        }

        if (_currentPlayingSting.IsPlaying)
        {
            StartCoroutine(FadeOutRoutine(_currentPlayingSting, RaceEndAudioConfigs.FadeTime));
        }

        _currentPlayingSting = DoctorAudio.Play2D(soundGroup);
        _currentPlayingBlockTime = blockTime;
    }

    private void OnOutOfFuel(PlayerCar playerCar)
    {
        PlayRaceEndSting(RaceEndAudioConfigs.OutOfFuel, RaceEndAudioConfigs.BlockTimeOutOfFuel);
    }

    /// <summary>
    /// Picks the sting by finishing position: 1, 2 and 3 have their own, and every other position
    /// uses the RaceAny sting.
    /// </summary>
    private void OnRaceFinished(PlayerCar playerCar)
    {
        switch (playerCar.PlayerGameplayData.EndingPosition)
        {
            case 1:
                PlayRaceEndSting(RaceEndAudioConfigs.Race1st, RaceEndAudioConfigs.BlockTime1st);
                break;
            case 2:
                PlayRaceEndSting(RaceEndAudioConfigs.Race2nd, RaceEndAudioConfigs.BlockTime2nd);
                break;
            case 3:
                PlayRaceEndSting(RaceEndAudioConfigs.Race3rd, RaceEndAudioConfigs.BlockTime3rd);
                break;
            default:
                PlayRaceEndSting(RaceEndAudioConfigs.RaceAny, RaceEndAudioConfigs.BlockTimeAny);
                break;
        }
    }

    /// <summary>
    /// A null clip with a fade time makes the current music fade out over FadeOutDuration during
    /// loading.
    /// </summary>
    void OnLoadStart()
    {
        PlayMusicClip(null, false, FadeOutDuration, 0);
    }

    /// <summary>
    /// Subscribes to the race events on each completed load; OnDestroy removes these handlers.
    /// </summary>
    void OnLoadFinish()
    {
        SetSnapshotFor(LoadingManager.Instance.CurrentLoadedScene);
        StartSceneMusic(LoadingManager.Instance.CurrentLoadedScene);

        if (RRApplication.Instance != null && RRApplication.Instance.Game != null)
        {
            RRApplication.Instance.Game.OnRaceFinished += OnRaceFinished;
            RRApplication.Instance.Game.OnOutOfFuel += OnOutOfFuel;
        }
    }

    /// <summary>
    /// Only race scenes, or a null scene, change the snapshot here, chosen by player count; counts
    /// outside 1 to 4 leave the snapshot unchanged.
    /// </summary>
    void SetSnapshotFor(HorizonScene scene)
    {
        if (scene != null && !scene.IsRace)
        {
            return;
        }

        switch (StaticData.NumPlayers)
        {
            case 1:
                RaceSnapshot1Player.TransitionTo(FadeInDuration);
                break;
            case 2:
                RaceSnapshot2Players.TransitionTo(FadeInDuration);
                break;
            case 3:
                RaceSnapshot3Players.TransitionTo(FadeInDuration);
                break;
            case 4:
                RaceSnapshot4Players.TransitionTo(FadeInDuration);
                break;
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps its blend to 0..1, so the curve value 0 gives -80 dB and 1 gives
    /// MaxSFXVolume; with a curve value of 0.5 and a max of 0 dB the mixer gets -40 dB.
    /// </summary>
    void InternalSetSfx(float volume)
    {
        Mixer.SetFloat(SFX_VOLUME, Mathf.Lerp(-80, MaxSFXVolume, SFXVolume.Evaluate(volume)));
    }

    /// <summary>
    /// Last user music level applied, which UnmuteMusic restores.
    /// </summary>
    float _previousMusicVolume;
    void InternalSetMusic(float volume)
    {
        // While the platform overrides background music, the user level is neither applied nor
        // remembered.
        if (InputHandler.Instance.Platform.IsSystemOverrideBGM)
        {
            return;
        }
        Mixer.SetFloat(MUSIC_VOLUME, Mathf.Lerp(-80, MaxMusicVolume, MusicVolume.Evaluate(volume)));
        _previousMusicVolume = volume;
    }
    /// <summary>
    /// Uses the curve at 0 rather than a fixed -80 dB, so the muted level follows the curve's first
    /// key.
    /// </summary>
    public void MuteMusic()
    {
        Mixer.SetFloat(MUSIC_VOLUME, Mathf.Lerp(-80, MaxMusicVolume, MusicVolume.Evaluate(0)));
    }
    public void UnmuteMusic()
    {
        Mixer.SetFloat(MUSIC_VOLUME, Mathf.Lerp(-80, MaxMusicVolume, MusicVolume.Evaluate(_previousMusicVolume)));
    }
    void InternalSetControllerSpeaker(bool value)
    {
        ControllerSpeakerOn = value;
    }

    /// <summary>
    /// Unpausing reapplies the race snapshot only; in non-race scenes the pause snapshot is not
    /// replaced here.
    /// </summary>
    void OnPause(bool p_paused)
    {
        if (p_paused)
        {
            PauseSnapshot.TransitionTo(FadeInDuration);
        }
        else
        {
            SetSnapshotFor(LoadingManager.Instance.CurrentLoadedScene);
        }
    }

    void OnEnable()
    {
        UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        // Both music sources start silent so the first clip fades in from zero.
        SourceA.volume = 0;
        SourceB.volume = 0;
    }

    void OnDisable()
    {
        UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
    }

    private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
    {
        PlayMusicForState(toState);
    }

    /// <summary>
    /// A forced clip for the state starts with ForcedMusicTransitionTime and its stored offset,
    /// without forcePlay, so the same clip already playing carries on uninterrupted.
    /// </summary>
    public void PlayMusicForState(string state)
    {   
        if (m_forcedMusicDictionary.ContainsKey(state))
        {
            var pair = m_forcedMusicDictionary[state];
            PlayMusicClip(pair.Music, false, ForcedMusicTransitionTime, pair.StartOffset);
        }

        switch (state)
        {
            case "TITLE":
                TitleSnapshot.TransitionTo(FadeInDuration);
                break;

            case "MODE_SELECTION":
            case "CAMPAIGN":
            case "TRACK_SELECTION":
            case "TOURNAMENT":
            case "ENDURANCE":
                MapSnapshot.TransitionTo(FadeInDuration);
                break;
        }

        if (state == "TITLE")
        {
            TitleSnapshot.TransitionTo(FadeInDuration);
        }
        else if (state == "CAMPAIGN")
        {
            MapSnapshot.TransitionTo(FadeInDuration);
        }
        else if (state == "MODE_SELECTION")
        {
            TitleSnapshot.TransitionTo(FadeInDuration);
        }

    }

    /// <summary>
    /// Chooses race music in priority order: Live Trials music, extra campaign custom music, the
    /// classic tune when that unlockable is on, the race's own clip, then the list entry for the
    /// race index. Non-race scenes keep their music.
    /// </summary>
    void StartSceneMusic(HorizonScene scene)
    {
        if (RRApplication.Instance == null)
        {
            return;
        }
        if (scene != null && !scene.IsRace)
        {
            return;
        }

        AudioClip clip;

        if (StaticData.SelectedGameMode == EGameMode.LiveTrials)
        {
            LiveTrialsGameModeData liveTrialsGameModeData = StaticData.GameModeData as LiveTrialsGameModeData;
            clip = liveTrialsGameModeData.GetLiveTrialsMusic;
        }
        else if (StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
        {
            ExtraCampaignGameModeData extraCampaign = StaticData.GameModeData as ExtraCampaignGameModeData;
            clip = extraCampaign.GetCustomMusic;
        }
        else if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.RetroSoundTrack))
        {
            clip = ClassicTune;
        }
        else if (StaticData.Race.Music != null)
        {
            clip = StaticData.Race.Music;
        }
        else
        {
            clip = GetMusicByRaceIndex();
        }

        // In Endurance and Tournament, a race whose music matches the last race's clip name
        // switches to its secondary clip when it has one, and the name played is stored for the
        // next race.
        if (StaticData.GameModeData.Mode == EGameMode.Endurance || StaticData.GameModeData.Mode == EGameMode.Tournament)
        {
            if (StaticData.GameModeData.LastPlayedMusicName == clip.name && StaticData.Race.SecondaryMusic != null)
            {
                clip = StaticData.Race.SecondaryMusic;
            }
            StaticData.GameModeData.LastPlayedMusicName = clip.name;
        }

        // forcePlay restarts the clip even if the same one is already playing, so each race starts
        // its music from the top.
        PlayMusicClip(clip, // audioClip
                      true, // forcePlay
                      FadeInDuration); // transitionTime
    }

    /// <summary>
    /// Returns null when no race is selected; otherwise wraps the race index over the list, so with
    /// 5 clips race index 7 gets clip 2.
    /// </summary>
    AudioClip GetMusicByRaceIndex()
    {
        if (StaticData.Race == null)
        {
            return null;
        }
        int raceIndex = GameItemContainer.Instance.GetIndexOfRace(StaticData.Race);
        return Music[raceIndex % Music.Count];
    }

    /// <summary>
    /// Moves one source toward its target volume at _transitionSpeed per second of unscaled time,
    /// so fades continue during pause.
    /// </summary>
    void UpdateSourceVolume(AudioSource source, float volume)
    {
        // check for starting or stopping
        if (volume < 0.01f && !source.isPlaying)
        {
            return;
        }
        // A source asked to be audible but idle starts at the pending offset; with a null clip it
        // stays idle and only the other source's fade-out is heard.
        if (volume > 0.01f && !source.isPlaying)
        {
            source.time = _offsetToSet;
            source.Play();
        }

        // update volume
        source.volume = Mathf.MoveTowards(source.volume, volume, _transitionSpeed * Time.unscaledDeltaTime);

        // check for audio end
        if (source.volume < 0.01f && volume < 0.01f && source.isPlaying)
        {
            // Clearing the clip once faded out means the next PlayMusicClip on this source begins
            // from a fresh assignment.
            source.Stop();
            source.clip = null;
        }
    }

    /// <summary>
    /// Polls each horn source every frame; every horn stops when not racing or while paused.
    /// </summary>
    private void UpdateHonk()
    {
        if (!StaticData.IsInRace || TimeManager.isPaused)
        {
            for (int i = 0; i < Honks.Length; i++)
            {
                Honks[i].Stop();
            }
        }
        else
        {
            for (int i = 0; i < Honks.Length; i++)
            {
                var source = Honks[i];

                bool honk = false;
                PlayerInputHandler playerInput = null;
                // Sources beyond the number of connected players never honk, and a player whose
                // car has finished the race is silenced.
                if (i < InputHandler.Instance.Players.Count)
                {
                    playerInput = InputHandler.Instance.Players[i];
                    honk = playerInput.IsHonking && playerInput.PlayerCar != null && !playerInput.PlayerCar.HasFinishedRace;
                }

                if (honk)
                {
                    // If no audio playing, start playing
                    if (!source.isPlaying)
                    {
                        // A new press restarts from silence, then ramps toward the curve's value
                        // for the time held at up to 20 volume units per second of scaled time.
                        PlaySoundOnController(source, playerInput.User.Id);
                        source.Play();
                        source.volume = 0f;
                    }

                    _honkTimer[i] += Time.deltaTime;
                    source.volume = Mathf.MoveTowards(source.volume, HonkVolumeCurve.Evaluate(_honkTimer[i]), 20 * Time.deltaTime);
                }
                else
                {
                    // Releasing resets the hold time and fades out at 10 units per second, so a
                    // horn at full volume stops after about 0.1 s.
                    _honkTimer[i] = 0;

                    if (source.isPlaying)
                    {
                        float volume = Mathf.MoveTowards(source.volume, 0, 10 * Time.deltaTime);
                        if (volume < 0.01f)
                        {
                            source.Stop();
                        }
                        else
                        {
                            source.volume = volume;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handle for the running RefreshVolumes coroutine; null when none is running.
    /// </summary>
    Coroutine _updateVolumesRoutine = null;

    void Update()
    {
        // Restarts the settings refresh whenever none is running and the profile is not ready.
        if(_updateVolumesRoutine == null && !UserProfilePersistence.Instance.UserProfileReady)
        {
            _updateVolumesRoutine = StartCoroutine(RefreshVolumes());
        }

        // The active source targets 1 and the other 0, which performs the crossfade after each
        // PlayMusicClip.
        UpdateSourceVolume(SourceA, (_sourceIndex == 0) ? 1 : 0);
        UpdateSourceVolume(SourceB, (_sourceIndex == 0) ? 0 : 1);
        UpdateHonk();

        CheckSystemMusic();
    }

    /// <summary>
    /// Forces music to -80 dB while a system overlay is up and the platform overrides background
    /// music, and restores the user level once the override ends.
    /// </summary>
    void CheckSystemMusic()
    {
        if (InputHandler.Instance.Platform.IsSystemOverlayActive && InputHandler.Instance.Platform.IsSystemOverrideBGM)
        {
            MuteMusicForSystemMusic();
        }
        else if (!InputHandler.Instance.Platform.IsSystemOverrideBGM && _mutedMusicForSystemMusic)
        {
            UnMuteMusicForSystemMusic();
        }
    }

    void MuteMusicForSystemMusic()
    {
        Mixer.SetFloat(MUSIC_VOLUME, -80);
        _mutedMusicForSystemMusic = true;
    }

    void UnMuteMusicForSystemMusic()
    {
        float defaultVolume;
        if (UserProfilePersistence.Instance.UserProfileReady)
        {
            defaultVolume = UserProfilePersistence.Instance.UserProfile.MusicVolume;
        }
        else
        {
            // Fallback music level used when the profile is not loaded yet.
            defaultVolume = 0.9f;
        }
        Mixer.SetFloat(MUSIC_VOLUME, Mathf.Lerp(-80, MaxMusicVolume, MusicVolume.Evaluate(defaultVolume)));
        _mutedMusicForSystemMusic = false;
    }

    /// <summary>
    /// Leaves music alone if the active source already plays this clip and forcePlay is false;
    /// otherwise loads the clip into the other source, which becomes active.
    /// </summary>
    void PlayMusicClip(AudioClip p_clip, bool forcePlay, float transitionTime = 0, float offset = 0)
    {
        // check if we're playing same music
        if (_source.isPlaying && _source.clip == p_clip && !forcePlay)
        {
            return;
        }

        // load clip
        _sourceIndex = 1 - _sourceIndex;
        // Speed is volume per second: a 0.5 s transition gives 2, reaching full volume in 0.5 s;
        // transitions of 0.01 s or less use 9999, which completes in one frame.
        _transitionSpeed = (transitionTime > 0.01f) ? (1 / transitionTime) : 9999f;
        _source.clip = p_clip;
        _source.time = 0f;
        _offsetToSet = offset; // this should be done at update when playing
        // Runs the full frame update at once so the new source starts this frame; this also polls
        // horns and system music.
        Update();
    }

    /// <summary>
    /// Volume split for a set of sound group ids between screen playback and the controller
    /// speaker.
    /// </summary>
    [Serializable]
    public class ControllerSoundData
    {
        public string[] SoundGroups;
        public float VolumeOnScreen;
        public float VolumeOnController;
    }

    /// <summary>
    /// Links a UI state name to a clip and the time in seconds the clip starts from.
    /// </summary>
    [Serializable]
    class ForceMusicPair
    {
        public AudioClip Music;
        public float StartOffset;

        [UIStateAttribute]
        public string UiStateName = string.Empty;
    }
}
