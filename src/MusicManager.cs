/*
 * Schedules looping musical parts on a beat grid built from the audio DSP clock. The parts are
 * per-beast motifs, element drums, chords, arpeggios and constellation sounds, and they play over
 * ambient sound beds. SyncAudioWithWorld rebuilds playingElements from the living beasts whenever
 * the world changes, and each continuing part carries its next trigger over from the previous list
 * so its loop keeps its place. insertedElements holds parts added by events, which stay until
 * removed. Each frame, Update advances every AudioScheduler whose next grid point falls within a
 * short lookahead, and CheckLoop starts any part due on that trigger with PlayScheduled.
 * CompletedLoadingAudio runs through GameManager's onInit after SetupMusic has supplied config and
 * definitions; it sorts the definitions, creates the pool and schedulers, and hooks the game,
 * bestiary and UI events that swap beds, snapshots and mute levels.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 649

public class MusicManager: MonoBehaviour {

        /// <summary>
        /// Single instance, created on the first access to instance; isLoaded reports whether that
        /// has happened without creating it.
        /// </summary>
        private static MusicManager _instance;

        public static MusicManager instance {
                get {
                        
                        // Lazily builds a GameObject carrying the component and parents it under
                        // GameManager's transform, so GameManager.instance must exist before the
                        // first access. The mute caches are read from persistence here but reach
                        // the mixers only once config exists (see CompletedLoadingAudio).
                        if (_instance == null) {
                                var go = new GameObject("MusicManager");
                                _instance = go.AddComponent<MusicManager>();

                                go.transform.SetParent (GameManager.instance.transform);

                                //init mute caches
                                _instance._musicMuted = GameManager.instance.persistenceManager.musicMuted;
                                _instance._sfxMuted = GameManager.instance.persistenceManager.sfxMuted;
                        }
                        return _instance;
                }
        }

        /// <summary>
        /// Lets callers test for the manager without the instance getter creating one as a side
        /// effect.
        /// </summary>
        public static bool isLoaded {
                get {
                        return _instance != null;
                }
        }

        /// <summary>
        /// Source of mixers, groups, beds, tempo and metronome for the whole class; assigned by
        /// SetupMusic. While it is null, the mute setters leave the mixers and persistence alone.
        /// </summary>
        public MusicManagerConfig config;


		/// <summary>
		/// Cached music mute state, seeded from persistence when the instance is created.
		/// </summary>
		private bool _musicMuted;

		public bool musicMuted {

			get {
				return _musicMuted;
			}

			// Mute maps to the MusicMasterVolume mixer parameter: -80 when muted, 0 at full level.
			// It is written to both the main and competitive mixers and saved to persistence.
			// Without config only the cache changes, which is why CompletedLoadingAudio reassigns
			// the cached value once config is in place.
			set {
				if (config != null) {
					var volume = (value) ? -80f : 0f;
					config.mainMixer.SetFloat("MusicMasterVolume", volume);
					config.competitiveMixer.SetFloat("MusicMasterVolume", volume);

					GameManager.instance.persistenceManager.musicMuted = value;
				}

				_musicMuted = value;
			}
		}

		private bool _sfxMuted;

		public bool sfxMuted {
			get {
				return _sfxMuted;
			}

			// Same scheme for sound effects, but only the main mixer receives SFXMasterVolume.
			set {
				if (config != null) {
					var volume = (value) ? -80f : 0f;
					config.mainMixer.SetFloat("SFXMasterVolume", volume);

					GameManager.instance.persistenceManager.sfxMuted = value;
				}

				_sfxMuted = value;
			}
		}

        /// <summary>
        /// One scheduled occurrence of a soundtrack definition: the def, the beast it belongs to,
        /// and where on its scheduler's grid it fires next. nextTrigger holds the whole trigger
        /// index and fractionalTrigger the part of a trigger to delay past it.
        /// </summary>
        [System.Serializable]
        public class PlayingElement: System.IEquatable<PlayingElement> {

                public PlayingElement(BeastSoundtrackDefinition _def) {
                        def = _def;
                }

                public PlayingElement(PlayingElement copy) {
                        def = copy.def;
                }

                /// <summary>
                /// Identity used by List.Contains, List.Remove and InsertBeastDef to recognise the
                /// same part across rebuilds: the same def and, unless this element is a drum, the
                /// same target beast. Elements with a null targetBeast match each other, which is
                /// how StopMiracleTick can remove an element it builds on the spot.
                /// </summary>
                public bool Equals(PlayingElement other) {
                        return def == other.def && (isElementDrum || targetBeast == other.targetBeast);
                }
                public BeastSoundtrackDefinition def;
                public Beast targetBeast;
                /// <summary>
                /// Trigger index on the def's scheduler at which this part fires next. CheckLoop
                /// fires only when it equals the scheduler's triggerCount, then advances it by the
                /// def's retrigger wait.
                /// </summary>
                public int nextTrigger;
                /// <summary>
                /// Fraction of one trigger, from 0 up to below 1, to delay past the grid point;
                /// taken from the fractional part of triggerOffset.
                /// </summary>
                public float fractionalTrigger;
                public BeastSoundtrackDefinition.ElementEffects migrationElement;
                public float pan;
                public bool isElementDrum;
                public BeastModel.Element drumElement;
                /// <summary>
                /// Extra offset for the second and later beasts of the same definition; set by
                /// SyncAudioWithWorld.
                /// </summary>
                public float multipleBeastOffset;

                /// <summary>
                /// Offset in triggers from the start of the bar: the def's base offset, plus
                /// multipleBeastOffset, plus the def's offset for a single migration element.
                /// Example: base 2, multiple-beast 4 and AIR with airMigrationOffset 0.5 give 6.5,
                /// which is trigger 6 plus half a trigger of delay. Combined flags such as
                /// AIRANDSEA match no case and add nothing.
                /// </summary>
                public float triggerOffset {
                        get {
                                var val = def.triggerOffset + multipleBeastOffset;
                                switch (migrationElement) {
                                        case BeastSoundtrackDefinition.ElementEffects.AIR:
                                                val += def.airMigrationOffset;
                                                break;
                                        case BeastSoundtrackDefinition.ElementEffects.LAND:
                                                val += def.landMigrationOffset;
                                                break;
                                        case BeastSoundtrackDefinition.ElementEffects.SEA:
                                                val += def.seaMigrationOffset;
                                                break;
                                }
                                return val;
                        }
                }

                /// <summary>
                /// True when the beast's UI shows a population of exactly 1; CheckLoop then asks
                /// the pool for a beat-repeat source. False when there is no target beast or no UI
                /// beast.
                /// </summary>
                public bool endangered {
                        get {
                                if (targetBeast != null) {
                                        var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast(targetBeast);
                                        if (uiBeast != null) {
                                                return uiBeast.displayPop == 1;
                                        }
                                }
                                return false;
                        }
                }
        }

        /// <summary>
        /// Parts derived from the world state; replaced wholesale by SyncAudioWithWorld and pruned
        /// in Update.
        /// </summary>
        public List<PlayingElement> playingElements = new List<PlayingElement>();
        /// <summary>
        /// Parts added by events: chords, arpeggios, constellation, bestiary bed and miracle ticks.
        /// They survive world syncs and leave only through Remove or StopAllInsertedSounds.
        /// </summary>
        public List<PlayingElement> insertedElements = new List<PlayingElement>();
        /// <summary>
        /// May hold the same beast more than once, so each TouchingBeast needs a matching
        /// ReleasedBeast.
        /// </summary>
        public List<Beast> touchingBeasts = new List<Beast>();
        public List<BeastModel.Element> touchingElements = new List<BeastModel.Element>();
        /// <summary>
        /// Chord, arpeggio and sky-piece definitions, sorted out of soundtrackDefs by
        /// CompletedLoadingAudio.
        /// </summary>
        List<BeastSoundtrackDefinition> chordDefs = new List<BeastSoundtrackDefinition>();
        List<BeastSoundtrackDefinition> arpDefs = new List<BeastSoundtrackDefinition>();
        List<BeastSoundtrackDefinition> constellationDefs = new List<BeastSoundtrackDefinition>();

        PlayingElement currentChord;
        PlayingElement currentArp;
        PlayingElement currentConstellation;
        /// <summary>
        /// The chords and arpeggios started by the last PlayChord. The next PlayChord removes them
        /// from insertedElements and reuses their trigger position.
        /// </summary>
        List<PlayingElement> currentChords;
        List<PlayingElement> currentArps;
        /// <summary>
        /// Starts at the enum's default value, so the first PlayChord picks some other type
        /// whenever the enum has more than one.
        /// </summary>
        BeastSoundtrackDefinition.ChordType currentChordType;

        /// <summary>
        /// A beat grid that splits one four-beat bar into barDivision triggers. nextTriggerTime is
        /// the DSP time of trigger number triggerCount, and the two always advance together.
        /// </summary>
        class AudioScheduler {
                public double nextTriggerTime;
                public double triggerSize;
                public int barDivision;
                public int triggerCount;

                /// <summary>
                /// Aligns the grid to the first point at or after the current DSP time. Example at
                /// 120 bpm with division 16: triggerSize = 60/120*4/16 = 0.125 s. At dspTime 10.3
                /// the round-down gives 10.25 and count 82, and the loop moves on to 10.375 and
                /// count 83. The division is clamped to at least 1.
                /// </summary>
                public AudioScheduler(int _barDivision, MusicManagerConfig config) {
                        barDivision = Mathf.Max(1, _barDivision);
                        triggerSize = 60f / config.bpm * 4f / barDivision;
                        nextTriggerTime = AudioSettings.dspTime - (AudioSettings.dspTime % triggerSize);
                        triggerCount = (int)Mathf.Floor((float)(AudioSettings.dspTime / triggerSize));

                        while (nextTriggerTime < AudioSettings.dspTime) {
                                MoveToNextTrigger();
                        }
                }

                public void MoveToNextTrigger() {
                        nextTriggerTime += triggerSize;
                        triggerCount++;
                }
        };

        /// <summary>
        /// One scheduler per bar division in use; GetSchedulerForBarDivision adds more on demand.
        /// </summary>
        List<AudioScheduler> audioSchedulers = new List<AudioScheduler>();
        /// <summary>
        /// The previous playingElements list, kept so InsertBeastDef can carry trigger positions
        /// over. The two lists are swapped on each sync rather than reallocated.
        /// </summary>
        List<PlayingElement> lastPlayingElements = new List<PlayingElement>();

        /// <summary>
        /// Sound effects of the current ambient bed, or null when no bed is playing. Beds are
        /// compared by reference to the config lists to tell which one is active.
        /// </summary>
        List<SoundEffectDefinition> currentlyPlayingBed = new List<SoundEffectDefinition>();

        AudioSourcePool pool;

        BeastModel beastModel;
	BeastSoundtrackDefinition[] soundtrackDefs;

	/// <summary>
	/// Gate for PlayChord, so that chords change once per presented piece rather than on every
	/// placement.
	/// </summary>
	private bool readyForChordChange;

        /// <summary>
        /// Setup waits for GameManager's onInit, which calls CompletedLoadingAudio.
        /// </summary>
        private void OnEnable() {
                GameManager.instance.onInit += CompletedLoadingAudio;
        }

	private void OnDisable(){
		GameManager.instance.onInit -= CompletedLoadingAudio;
	}

        /// <summary>
        /// Unsubscribes in stages and stops early when GameManager or its UI parts are already
        /// gone.
        /// </summary>
        private void OnDestroy() {
                if (GameManager.instance == null)
                        return;
		GameManager.instance.piecePresentingManager.onPiecePresented -= OnPiecePresented;
		GameManager.instance.piecePlacementManager.onPlaced -= OnPlacedCompleted;
		GameManager.instance.onSetState -= OnStateChanged;
                GameManager.instance.onGameTypeChanged -= OnGameTypeChanged;
                if (GameManager.instance.uiManager == null)
                        return;
		GameManager.instance.uiManager.onBeastEndangeredChanged -= OnBeastEndangeredChanged;
                if (GameManager.instance.uiManager.bestiary == null)
                        return;
		GameManager.instance.uiManager.bestiary.onSetState -= OnBestiaryStateChanged;
        }

        /// <summary>
        /// For each element, the number of living beasts and the sum of their pop; rebuilt by
        /// SyncAudioWithWorld to choose element drums.
        /// </summary>
        Dictionary<BeastModel.Element, ElementCount> elementCounts = new Dictionary<BeastModel.Element, ElementCount>();

        struct ElementCount {
                public int elementScore;
                public int elementPopulation;
        }

        /// <summary>
        /// Number of living beasts per definition during a sync, used to stagger duplicates by
        /// multipleBeastOffset.
        /// </summary>
        Dictionary<BeastDefinition, int> beastCounts = new Dictionary<BeastDefinition, int>();

        /// <summary>
        /// Order matters: stale parts are dropped and resynced before the schedulers fire, and
        /// volumes are refreshed last, after new sources may have been assigned.
        /// </summary>
        private void Update() {
                
                if (config != null && !config.enabled) { return; }	
                if (GameManager.instance == null) { return; }

                var dirty = false;

                // Outside the bestiary, any element whose def reports a change is removed and the
                // world is resynced. In the bestiary the preview parts are left alone.
                if( GameManager.instance.state != GameManager.State.Bestiary ) {
                    for (int i = playingElements.Count - 1; i >= 0; --i) {
                        if (playingElements[i].def.HasChanged()) {
                                playingElements.RemoveAt(i);
                                dirty = true;
                        }
                    }
                }

                if (dirty)
                        SyncAudioWithWorld();


                // Lookahead window in seconds. Each grid point is handled once it is within 0.125
                // s, which gives PlayScheduled time to start it on time. The while loop also
                // catches up on several points after a long frame.
                float length = 0.125f;
                for (int i = 0; i < audioSchedulers.Count; ++i) {
                         var sched = audioSchedulers[i];

                        while (AudioSettings.dspTime + length > sched.nextTriggerTime) {
                                
                                CheckPlayingLoopsForTrigger(sched);

                                sched.MoveToNextTrigger();
                        }
                }

                // Each def's source volume is reset to its final gain every frame, then ducked by
                // touchMuteMultiplier while the player touches beasts. Beast motifs are ducked
                // when their beast is not among the touched ones; every other def type is ducked
                // when its drumElement is not among the touched elements.
                for (int i = 0; i < playingElements.Count; ++i) {
                        var def = playingElements[i].def;
                        if (def.source) {
                                def.source.volume = def.gainFinal;
                                if (def.defType == BeastSoundtrackDefinition.SoundtrackDefType.Beast) {
                                        if (touchingBeasts.Count > 0 && !touchingBeasts.Contains(playingElements[i].targetBeast)) {
                                                def.source.volume *= config.touchMuteMultiplier; } } 
                                else if (touchingElements.Count > 0 && !touchingElements.Contains(playingElements[i].drumElement)) {
                                        def.source.volume *= config.touchMuteMultiplier;
                                }
                        }
                }
        }

    	/// <summary>
    	/// Stores the snapshot in lastSnapshot and blends the mixer to it over speed seconds.
    	/// </summary>
    	public void ChangeToSnapshot(AudioMixerSnapshot snapshot, float speed) {
            lastSnapshot = snapshot;
            lastSnapshot.TransitionTo(speed);
           
    	}
    
    	/// <summary>
    	/// Does nothing while competitive music is active. Otherwise it replaces any bed with the
    	/// world bed, rebuilds the world parts and removes the filter.
    	/// </summary>
    	public void StartTransitionToGame() {
                if (ShouldDeferToCompetitive()) {
                        return;
                }

                StopAllSoundbeds();
    		currentlyPlayingBed = config.worldBed;
    		SyncAudioWithWorld();
    		ChangeToSnapshot (config.noFilter, .5f);
            
    		foreach (var sfxDef in currentlyPlayingBed) {
                GameManager.instance.sfxManager.PlayEffect( sfxDef );
            }

    	}

        /// <summary>
        /// Stops each bed effect by name, then records that no bed is playing.
        /// </summary>
        public void StopAllSoundbeds() {
                if (currentlyPlayingBed != null) {
                        foreach (var sfxDef in currentlyPlayingBed) {
                                GameManager.instance.sfxManager.StopSoundEffect(sfxDef.name);
                        }
                }
                currentlyPlayingBed = null;
        }

        /// <summary>
        /// Drops all event-added parts and stops every pooled source. World parts stay in
        /// playingElements and start again at their next triggers.
        /// </summary>
        public void StopAllInsertedSounds() {
                insertedElements.Clear();
                StopAll();
        }

        public void StopAll() {
                pool.StopAll();
        }

        public void StartCollapse() {
                ChangeToSnapshot (config.gameoverSnapshot, .5f);
        }

        /// <summary>
        /// Returns to the filtered snapshot when the presented-piece bed is active, otherwise to
        /// the unfiltered one.
        /// </summary>
        public void StopCollapse() {
                if (currentlyPlayingBed == config.presentedBed) {
                        ChangeToSnapshot (config.filtered, .5f);
                } else {
                        ChangeToSnapshot (config.noFilter, .5f);
                }
        }

        /// <summary>
        /// Outside menu states, silences all game sound through the AllGameSound parameter and,
        /// unless music is muted, plays the disconnect bed. PlatformReconnected undoes both,
        /// stopping the bed even if it was never started.
        /// </summary>
        public void PlatformDisconnected() {
                if (MenuMusicState(GameManager.instance.state)) {
                        return;
                }
                config.mainMixer.SetFloat("AllGameSound", -80f);
                if (musicMuted) {
                        return;
                }
                foreach (var sfxDef in config.platformDisconnectBed) {
                        GameManager.instance.sfxManager.PlayEffect(sfxDef);
                }
        }
        public void PlatformReconnected() {
                if (MenuMusicState(GameManager.instance.state)) {
                        return;
                }
                config.mainMixer.SetFloat("AllGameSound", 0f);
                foreach (var sfxDef in config.platformDisconnectBed) {
                        GameManager.instance.sfxManager.StopSoundEffect(sfxDef.name);
                }
        }

        /// <summary>
        /// States whose music the platform connect events leave untouched.
        /// </summary>
        bool MenuMusicState(GameManager.State stateToCheck) {
                switch(stateToCheck) {
                        case GameManager.State.PreConnect:
                        case GameManager.State.Credits:
                        case GameManager.State.DIYMode:
                        case GameManager.State.MainMenu:
                        case GameManager.State.AppSettings:
                        return true;
                        default:
                        return false;
                }
        }
    
        /// <summary>
        /// Linear fade driven by Time.time, one step per frame, that finishes on the exact target.
        /// Example: pitch 1 to 0 over 2 s is 0.75 after 0.5 s. A fadeTime of 0 skips the loop and
        /// sets the target at once.
        /// </summary>
        public IEnumerator FadePitch(AudioSource source, float pitchTarget, float fadeTime) {

                var startTime = Time.time;
                var startPitch = source.pitch;
                var delta = pitchTarget - startPitch;
                while (Time.time < startTime + fadeTime) {
                        var percentage = (Time.time - startTime) / fadeTime;
                        var newPitch = startPitch + (delta * percentage);
                        source.pitch = newPitch;
                        yield return new WaitForEndOfFrame ();
                }
                source.pitch = pitchTarget;
        }

        /// <summary>
        /// Same linear fade for volume; with stopAtEnd the source stops after reaching the target.
        /// The name parameter is not read here.
        /// </summary>
        public IEnumerator FadeSource(AudioSource source, float volumeTarget, float fadeTime, bool stopAtEnd = false, string name = "") {
                var startTime = Time.time;
                var startVolume = source.volume;
                var delta = volumeTarget - startVolume;
                while (Time.time < startTime + fadeTime) {
                        var percentage = (Time.time - startTime) / fadeTime;
                        var newVolume = startVolume + (delta * percentage);
                        source.volume = newVolume;
                        yield return new WaitForEndOfFrame ();
                }
                source.volume = volumeTarget;
                if (stopAtEnd) {
                        source.Stop();
                }
        }

        /// <summary>
        /// Starts the constellation sound for the first sky-piece def matching the presented piece
        /// type, then changes chords. readyForChordChange is set before PlayChord, which clears it,
        /// and set again afterwards, so a later OnPlacedCompleted may change chords too.
        /// </summary>
        public void OnPiecePresented(PieceStackEntry pieceStackEntry) {
                var pd = pieceStackEntry.maybePieceData;
                foreach (var def in constellationDefs) {
                        if (def.piece == pd.type) {
                                currentConstellation = new PlayingElement(def);
                                InsertNonBeastDef(currentConstellation);
                                break;
                        }
                }
		readyForChordChange = true;
                PlayChord(true);
		readyForChordChange = true;
        }
        
        /// <summary>
        /// Removes the element by Equals; currentConstellation still references it.
        /// </summary>
        public void StopConstellationSound() {
                if (currentConstellation != null)
                        insertedElements.Remove(currentConstellation);
        }

        /// <summary>
        /// Hooked to GameManager.onGameBeforePiece. Rebuilds the world parts, then changes chords
        /// if readyForChordChange allows.
        /// </summary>
        public void OnPlacedCompleted() {
                SyncAudioWithWorld();
                PlayChord();
        }

        /// <summary>
        /// The touched-element list is rebuilt from the beasts so that the ducking in Update stays
        /// consistent with them.
        /// </summary>
        public void TouchingBeast(Beast beast) {
                touchingBeasts.Add(beast);
                BuildTouchingElementList();
        }

        public void ReleasedBeast(Beast beast) {
                touchingBeasts.Remove(beast);
                BuildTouchingElementList();
        }

        /// <summary>
        /// Must run before CompletedLoadingAudio, which iterates soundtrackDefs and reads config.
        /// Null definitions are dropped here.
        /// </summary>
        public void SetupMusic(MusicManagerConfig config, BeastSoundtrackDefinition[] soundtrackDefs) {
                this.config = config;
                this.soundtrackDefs = soundtrackDefs.Where(def => def != null).ToArray();
        }

        /// <summary>
        /// Replaces the current chords and arpeggios with a new set of a different chord type. It
        /// returns early in competitive games, when there are no beasts, or when
        /// readyForChordChange is not set; otherwise it clears that flag.
        /// </summary>
        void PlayChord(bool inSky = false) {
                if (GameManager.instance.competitive || GameManager.instance.beastModel.beasts.Count == 0 || !readyForChordChange) {
                        return;
                }
			
		readyForChordChange = false;

                // Shuffled so that matching chords are inserted in random order.
                chordDefs = chordDefs.Shuffle();

                var nextChord = chordDefs[0];

                var nextChordType = BeastSoundtrackDefinition.ChordType.I;

                var piecePlayedCount = GameManager.instance.pieceManager.piecesPlayed;
                // The old parts are removed first, and the last one's nextTrigger goes to the new
                // parts so the change lands on the same grid position. A 0, meaning none were
                // playing, makes InsertNonBeastDef start them on the next trigger.
                var chordNextTrigger = StopAllChords();
                var arpNextTrigger = StopAllArps();

                var values = new List<BeastSoundtrackDefinition.ChordType>();

                foreach (BeastSoundtrackDefinition.ChordType val in System.Enum.GetValues(typeof(BeastSoundtrackDefinition.ChordType))) {
                        values.Add(val);
                }
                values = values.Shuffle();

                foreach (var chordType in values) {
                        if (chordType != currentChordType) {
                                nextChordType = chordType;
                                break;
                        }
                }
                currentChords = new List<PlayingElement>();
                currentArps = new List<PlayingElement>();

                var stackLow = 0;
                var stackHigh = 24;

                // Adds every chord of the chosen type whose stackedPieceCount range contains the
                // number of pieces played, bounds included. Example: a range of 4 to 10 accepts 6
                // pieces played but not 11.
                foreach (var cd in chordDefs) {
                        stackLow = cd.stackedPieceCount.lowValue;
                        stackHigh = cd.stackedPieceCount.highValue;
                        if (cd.chordType == nextChordType && piecePlayedCount <= stackHigh && piecePlayedCount >= stackLow) {
                                var playingChord = new PlayingElement(cd);
                                playingChord.nextTrigger = chordNextTrigger;
                                currentChords.Add(playingChord);
                                InsertNonBeastDef(playingChord);
                        }
                }

                // Arpeggios join only when at least one fabulous beast exists, filtered the same
                // way by arpFabBeastCount.
                var fabCount = 0;
                var arpLow = 0;
                var arpHigh = 12;
                foreach (var beast in GameManager.instance.beastModel.beasts) {
                        if (beast.isFabulous) {
                                fabCount++;
                        }
                }
                if (fabCount > 0) {
                        foreach (var cd in arpDefs) {
                                arpLow = cd.arpFabBeastCount.lowValue;
                                arpHigh = cd.arpFabBeastCount.highValue;
                                if (cd.chordType == nextChordType && fabCount <= arpHigh && fabCount >= arpLow) {
                                        var playingChord = new PlayingElement(cd);
                                        playingChord.nextTrigger = arpNextTrigger;
                                        currentArps.Add(playingChord);
                                        InsertNonBeastDef(playingChord);
                                }
                        }
                }
                currentChordType = nextChordType;
        }

        /// <summary>
        /// Removes the current chords from insertedElements and returns the nextTrigger of the last
        /// one, or 0 when there are none.
        /// </summary>
        int StopAllChords() {
                var triggerLength = 0;
                if (currentChords != null && currentChords.Count > 0) {
                       
                        foreach(var c in currentChords) {
                                triggerLength = c.nextTrigger;
                                insertedElements.Remove(c);
                        }
                }
                return triggerLength;
        }

        /// <summary>
        /// Same as StopAllChords, for the current arpeggios.
        /// </summary>
        int StopAllArps() {
                var triggerLength = 0;
                if (currentArps != null && currentArps.Count > 0) {
                        foreach (var a in currentArps) {
                                triggerLength = a.nextTrigger;
                                insertedElements.Remove(a);
                        }
                }
                return triggerLength;
        }

	private void CompletedLoadingAudio(){


		if( config == null ){ Logging.LogError( "CompletedLoadingAudio but config is null"); }

		// Runs once GameManager signals init; from here the manager follows placements and
		// presented pieces.
		GameManager.instance.onGameBeforePiece += OnPlacedCompleted;
		GameManager.instance.piecePresentingManager.onPiecePresented += OnPiecePresented;
		beastModel = GameManager.instance.beastModel;


                // Non-arpeggio chords, arpeggios and sky-piece defs each go to their own list.
                foreach (var soundtrackDef in soundtrackDefs) {
			if (soundtrackDef != null) {
				if (soundtrackDef.defType == BeastSoundtrackDefinition.SoundtrackDefType.Chord) {
					if (soundtrackDef.arpeggio) {
						arpDefs.Add (soundtrackDef); 
					} else {
						chordDefs.Add (soundtrackDef); 
					}
				}

				if (soundtrackDef.defType == BeastSoundtrackDefinition.SoundtrackDefType.SkyPiece) {
					constellationDefs.Add (soundtrackDef);
				}
			} else {
				Logging.LogError ("null soundtrackDef");
			}
		}


		// The pool supplies every AudioSource used for scheduled parts.
		pool = gameObject.AddComponent<AudioSourcePool>();

		GameManager.instance.onSetState += OnStateChanged;
                GameManager.instance.onGameTypeChanged += OnGameTypeChanged;
		GameManager.instance.uiManager.onBeastEndangeredChanged += OnBeastEndangeredChanged;
		GameManager.instance.uiManager.bestiary.onSetState += OnBestiaryStateChanged;

		// A 16-division scheduler always exists. The element beat-repeat divisions get schedulers
		// now, sharing one when their values coincide.
		var audioScheduler = new AudioScheduler (16, config);
		audioSchedulers.Add (audioScheduler);

		GetSchedulerForBarDivision (config.airBeatRepeatDivision);
		GetSchedulerForBarDivision (config.seaBeatRepeatDivision);
		GetSchedulerForBarDivision (config.landBeatRepeatDivision);

		// Builds the first world parts and enters the main-menu music state. The cached mute flags
		// are then reassigned so that the setters reach the mixers and persistence now that config
		// is set.
		SyncAudioWithWorld ();
		OnStateChanged (GameManager.State.MainMenu);
		
		musicMuted = _musicMuted;
    	sfxMuted = _sfxMuted;
	}

	/// <summary>
	/// On a beast's detail page, previews that beast: a temporary Beast at its definition's start
	/// population gets its motif and one to three random drums of its element, since Random.Range
	/// with int bounds excludes 4. Passing an empty previous list makes each part start
	/// bar-aligned. Returning to the list resyncs with the world, which discards the preview parts.
	/// </summary>
	void OnBestiaryStateChanged(UIBestiaryManager.State newState){
		switch (newState) {
		case UIBestiaryManager.State.BeastDetail:
			var persistence = GameManager.instance.uiManager.bestiary.currentBeast;

			if (persistence != null) {
				var def = persistence.beastDefinition;
				var beast = new Beast (def, BeastIdentity.Default, def.startPop);

				var defs = GetSoundtrackDefForBeast (beast);
				foreach (var d in defs) {
					InsertBeastDef (d, new List<PlayingElement> ());
				}

				var elementChords = new List<BeastSoundtrackDefinition> (soundtrackDefs);
				// Shuffled before filtering, so the first count entries form a random pick.
				elementChords = elementChords.Shuffle ().Where (
					                sDef => sDef != null && sDef.defType == BeastSoundtrackDefinition.SoundtrackDefType.ElementDrum && sDef.targetElement == beast.element).ToList ();

				var count = UnityEngine.Random.Range (1, 4);
				
				for (var drumI = 0; drumI < count; drumI++) {
					var pel = new PlayingElement (elementChords [drumI]);
					pel.isElementDrum = true;
					pel.drumElement = beast.element;
					InsertBeastDef (pel, new List<PlayingElement> ());
				}
			} else {
				Logging.LogError( "GameManager.instance.uiManager.bestiary.currentBeast null" );
			}
			break; 

		case UIBestiaryManager.State.BeastList:
			SyncAudioWithWorld();
			break; 
		}
	}

        /// <summary>
        /// Clears event parts and reapplies the current state's music for the new game type.
        /// </summary>
        void OnGameTypeChanged() {
                StopAllInsertedSounds();
                OnStateChanged( GameManager.instance.state );
        }

	/// <summary>
	/// Works in two passes. The first decides whether the current bed stops; the second, run only
	/// with config enabled, picks the new bed, snapshot and parts. Finally every effect of the
	/// current bed goes to PlayEffect, including a bed that was kept running.
	/// </summary>
	void OnStateChanged(GameManager.State newState){
                // Already-playing music is stopped on most of these state changes, but music
                // that would stomp on competitive game music is not started.
                bool stopPlayingMusic = true;

		switch (newState) {
		case GameManager.State.MainMenu:
                        StopAllInsertedSounds();

                        // Keeps the splash bed running into the menu unless competitive music is
                        // active.
                        if (currentlyPlayingBed == config.splashBed) {
                            stopPlayingMusic = ShouldDeferToCompetitive();
                        }
                        break;
                case GameManager.State.Bestiary:
                        stopPlayingMusic = true;
                        break;
                case GameManager.State.GamePiecePresented:
			// Lets the next PlayChord change chords for this piece.
			readyForChordChange = true;
                        if (currentlyPlayingBed == config.presentedBed) {
                            stopPlayingMusic = false;
                        }
                        break;
                case GameManager.State.GamePiecePlayed:
                        StopConstellationSound();
                        if (currentlyPlayingBed == config.presentedBed) {
                            stopPlayingMusic = false;
                        }
                        break;
                case GameManager.State.GameBeforePiece:
                case GameManager.State.DrawUpAtStart:
                        // Keeps the world bed running between pieces unless competitive music is
                        // active.
                        if (currentlyPlayingBed == config.worldBed) {
                            stopPlayingMusic = ShouldDeferToCompetitive();
                        }
                        break;
                case GameManager.State.End:
                        StopAllInsertedSounds();
                        break;
                }

                if (stopPlayingMusic) {
                        StopAllSoundbeds();
                }

                if(!config.enabled){ return; } 

		switch (newState) {
		case GameManager.State.MainMenu:
                    if (!ShouldDeferToCompetitive()) {
                        currentlyPlayingBed = config.splashBed;
                        ChangeToSnapshot(config.menu, .5f);
                        SyncAudioWithWorld();
                    }
                    break;
                case GameManager.State.Bestiary:
                        // Bestiary bed parts are inserted as bar-aligned elements rather than
                        // played as sound effects; currentlyPlayingBed stays null here.
                        foreach (var sfxDef in config.bestiaryBed) {
                                var element = new PlayingElement(sfxDef);
                                InsertNonBeastDef( element, false );
                        }
                        break;
                case GameManager.State.GamePiecePresented:
                        currentlyPlayingBed = config.presentedBed;
                        ChangeToSnapshot (config.filtered, config.toSkyTransitionSpeed);
                        break;
                case GameManager.State.GamePiecePlayed:
                        currentlyPlayingBed = config.presentedBed;
                        ChangeToSnapshot (config.noFilter, config.toWorldTransitionSpeed);
                        break;
                case GameManager.State.GameBeforePiece:
                case GameManager.State.DrawUpAtStart:
                    if (!ShouldDeferToCompetitive()) {
                        currentlyPlayingBed = config.worldBed;
                        SyncAudioWithWorld();
                        ChangeToSnapshot (config.noFilter, .5f);
                    }
                    break;
                case GameManager.State.End:
                        // Game over clears each definition's sticky clip, then rebuilds the parts
                        // under the game-over snapshot. The bed was stopped in the first pass, so
                        // no bed effects play.
                        foreach (var soundtrackDef in soundtrackDefs) {
                                if (soundtrackDef != null)
                                        soundtrackDef.ClearStickyClip();
                        }
                        ChangeToSnapshot (config.gameoverSnapshot, .5f);
                        SyncAudioWithWorld ();
                        break;
                }

                if (currentlyPlayingBed != null) {
                        foreach (var sfxDef in currentlyPlayingBed) {
			
				GameManager.instance.sfxManager.PlayEffect( sfxDef );
			}
                }
	
	}

	/// <summary>
	/// A population change can alter which parts apply, so they are rebuilt.
	/// </summary>
	void OnBeastEndangeredChanged(Beast beast){
		SyncAudioWithWorld ();
	}

	/// <summary>
	/// Chooses at most one motif for a beast. A crossbred beast first looks for motifs whose parent
	/// pair matches in either order; without a cross or a match, motifs targeting any of its
	/// ancestors are used. Only motifs whose fabulous flag equals the beast's remain, and one is
	/// picked at random, so the result holds zero or one element.
	/// </summary>
	List<PlayingElement> GetSoundtrackDefForBeast(Beast beast) {

		IEnumerable<BeastSoundtrackDefinition> matchingSoundtrackDefs = null; 

                var motifs = soundtrackDefs.Where(sd => sd.defType == BeastSoundtrackDefinition.SoundtrackDefType.Beast);

                if (beast.definition.isFromCross) {
                        var parentOne = beast.definition.fromCross1;
                        var parentTwo = beast.definition.fromCross2;

                        matchingSoundtrackDefs = motifs.Where(bsd => 
                                ((parentOne == bsd.parentOne && parentTwo == bsd.parentTwo) ||
                                 (parentOne == bsd.parentTwo && parentTwo == bsd.parentOne)));

                }

                if (!beast.definition.isFromCross || !matchingSoundtrackDefs.Any()) {
                        var ancestors = BeastModel.FindAncestors(beast);
                        matchingSoundtrackDefs = motifs.Where( bsd => ancestors.Contains( bsd.targetBeast)).ToList();
                }
            
            matchingSoundtrackDefs = matchingSoundtrackDefs.Where( bsd => bsd.fabulous == beast.isFabulous);

            var defs = new List<PlayingElement>();
			if (matchingSoundtrackDefs.Any()) {
				var matchingDef = matchingSoundtrackDefs.PickRandom ();
				var element = new PlayingElement (matchingDef);
				// A migrated beast takes its element as the migration flag, which shifts
				// triggerOffset and, for air and sea, the mixer group.
				if (beast.definition.isFromMigrate) {
					switch (beast.definition.element) {
					case BeastModel.Element.Air:
						element.migrationElement |= BeastSoundtrackDefinition.ElementEffects.AIR;
						break;
					case BeastModel.Element.Land:
						element.migrationElement |= BeastSoundtrackDefinition.ElementEffects.LAND;
						break;
					case BeastModel.Element.Sea:
						element.migrationElement |= BeastSoundtrackDefinition.ElementEffects.SEA;
						break;
					}
				}

				var uiBeast = GameManager.instance.uiManager.uiWorld.GetUIBeastForBeast (beast);
				if (uiBeast != null) {
					// Pan comes from the UI parent's x position as (x + 1000) / 1000, so x = -1000
					// gives 0 and x = -500 gives 0.5.
					element.pan = (uiBeast.GetRectTransform ().parent.position.x + 1000f) / 1000f;
				} else {
					element.pan = 0;
				}
				
				element.targetBeast = beast;
				defs.Add(element);
			} 
			return defs;
	}
     
	/// <summary>
	/// Returns the scheduler with exactly this division. If none exists, it creates and registers a
	/// new one aligned to the current time.
	/// </summary>
	private AudioScheduler GetSchedulerForBarDivision(int barDivision) {
		AudioScheduler audioScheduler = null;
		foreach (var sched in audioSchedulers) {
			if (sched.barDivision == barDivision) {
				audioScheduler = sched;
				break;
			}
		}

		if (audioScheduler == null) {
			audioScheduler = new AudioScheduler (barDivision, config);
			audioSchedulers.Add (audioScheduler);
		}
		return audioScheduler;
	}

	/// <summary>
	/// Adds an event part to insertedElements. With playAsSoonAsPossible false, the part starts at
	/// its offset within the current bar and moves forward by whole bars until it is not in the
	/// past. Example: triggerCount 83, division 16 and offset 2.5 give 80 + 2 = 82, bumped to 98
	/// with half a trigger of delay. Otherwise a nextTrigger of 0 means the next trigger, and a
	/// carried-over value advances by whole bars until it reaches the current count.
	/// </summary>
	void InsertNonBeastDef(PlayingElement element, bool playAsSoonAsPossible = true) {
                var def = element.def;
                var sched = GetSchedulerForBarDivision(def.barDivision);
                if (!playAsSoonAsPossible) {
                        element.nextTrigger = sched.triggerCount - (sched.triggerCount % sched.barDivision) + (int)Mathf.Floor(element.triggerOffset);
                        while (element.nextTrigger < sched.triggerCount) {
                                element.nextTrigger += sched.barDivision;
                        }
                        element.fractionalTrigger = element.triggerOffset - Mathf.Floor (element.triggerOffset);
                } else if (element.nextTrigger == 0) {
                        element.nextTrigger = sched.triggerCount + 1;
                } else {
                        while (element.nextTrigger < sched.triggerCount) {
                                element.nextTrigger += sched.barDivision;
                        }
                }
                element.fractionalTrigger = element.triggerOffset - Mathf.Floor (element.triggerOffset);
                insertedElements.Add(element);
        }

	/// <summary>
	/// Adds a world part to playingElements. A part with no equal in the previous list starts
	/// bar-aligned, as in InsertNonBeastDef, and so does the metronome. A continuing part copies
	/// the previous element's trigger position, so its loop keeps its timing across the rebuild.
	/// </summary>
	void InsertBeastDef(PlayingElement element, List<PlayingElement> lastPlayingElements) {
		BeastSoundtrackDefinition def = element.def;
		AudioScheduler sched = GetSchedulerForBarDivision (def.barDivision);
		if (!lastPlayingElements.Contains (element) || def == config.metronome) {
			element.nextTrigger = sched.triggerCount - (sched.triggerCount % sched.barDivision) + (int)Mathf.Floor(element.triggerOffset);
			while (element.nextTrigger < sched.triggerCount) {
				element.nextTrigger += sched.barDivision;
			}
			element.fractionalTrigger = element.triggerOffset - Mathf.Floor (element.triggerOffset);
		} else {
			for (var i = 0; i < lastPlayingElements.Count; ++i) {
				if (lastPlayingElements [i].Equals (element)) {
					element.nextTrigger = lastPlayingElements [i].nextTrigger;
					element.fractionalTrigger = lastPlayingElements [i].fractionalTrigger;
					break;
				}
			}
		}
		playingElements.Add (element);
	}

        /// <summary>
        /// Picks drums for one element by living beast count when useBeastCount is set, otherwise
        /// by summed pop; both ranges include their bounds. Example: an elementScore range of 3 to
        /// 5 accepts scores 3, 4 and 5. Each chosen def becomes a drum element tagged with the
        /// element.
        /// </summary>
        List<PlayingElement> UpdateElementDrumClip(BeastModel.Element element, ElementCount count, List<PlayingElement> lastPlayingElements) {
                var playingElements = new List<PlayingElement>();

                var elementChords = new List<BeastSoundtrackDefinition>(soundtrackDefs);

                var defs = elementChords.Where(
                        sDef => sDef != null && sDef.defType == BeastSoundtrackDefinition.SoundtrackDefType.ElementDrum && sDef.targetElement == element )
                        .Where( sDef => ( sDef.useBeastCount &&
                                        sDef.beastCount.lowValue <= count.elementPopulation && sDef.beastCount.highValue >= count.elementPopulation ) ||
                                ( !sDef.useBeastCount &&
                                        sDef.elementScore.lowValue <= count.elementScore && !(sDef.elementScore.highValue < count.elementScore) ) );

                foreach (var def in defs) {
                        if (def != null) {
                                var pel = new PlayingElement(def);
                                pel.isElementDrum = true;
                                pel.drumElement = element;
                                playingElements.Add(pel);
                        }
                }
                return playingElements;
        }


	/// <summary>
	/// Rebuilds playingElements from the world, unless competitive music is active.
	/// </summary>
	private void SyncAudioWithWorld() {

		if (ShouldDeferToCompetitive()) {
			return;
		}

		// Swaps rather than copies: the old list becomes lastPlayingElements for InsertBeastDef,
		// and the other list is emptied for reuse.
		var tmp = lastPlayingElements;
		lastPlayingElements = playingElements;
		playingElements = tmp;
		playingElements.Clear ();

		elementCounts.Clear ();
		beastCounts.Clear ();
		// Extinct beasts add nothing to the counts or parts.
		foreach (var beast in beastModel.beasts) {
			if (beast.extinct) {
				continue;
			}

			if (!elementCounts.ContainsKey (beast.definition.element)) {
				elementCounts [beast.definition.element] = new ElementCount ();
			}

			if (!beastCounts.ContainsKey (beast.definition)) {
				beastCounts [beast.definition] = 0;
			}
			beastCounts [beast.definition]++;

			// ElementCount is a struct, so the copy is modified and then written back.
			var ec = elementCounts [beast.definition.element];
			ec.elementPopulation++;
			ec.elementScore += beast.pop;
			elementCounts [beast.definition.element] = ec;

			var motifs = GetSoundtrackDefForBeast (beast);
			foreach( var motif in motifs ){
				// The nth beast of one definition is offset by (n - 1) times the def's
				// multipleBeastOffset. Example: with an offset of 4, the third beast gets 8
				// triggers.
				if (beastCounts [beast.definition] > 1) {
					motif.multipleBeastOffset = (beastCounts [beast.definition] - 1) * motif.def.multipleBeastOffset;
				}
				InsertBeastDef (motif, lastPlayingElements);
			}
			
		}

		// The metronome part is always present; CheckLoop gates its sound on enableMetronome.
		InsertBeastDef (new PlayingElement (config.metronome), lastPlayingElements);

		// Adds the drums for each element with living beasts, using the counts gathered above.
		foreach (var kv in elementCounts) {
			var elementalDefs = UpdateElementDrumClip (kv.Key, kv.Value, lastPlayingElements);
			foreach (var drum in elementalDefs) {
				InsertBeastDef (drum, lastPlayingElements);
			}
		}
	}

	/// <summary>
	/// Distinct elements of the touched beasts.
	/// </summary>
	private void BuildTouchingElementList(){
		touchingElements.Clear ();
		for (var i = 0; i < touchingBeasts.Count; ++i) {

			if (!touchingElements.Contains (touchingBeasts [i].element)) {
				touchingElements.Add (touchingBeasts [i].element);
			}
		}
	}

        /// <summary>
        /// Logs and returns null for a clip that is neither loaded nor streaming. Mixer groups are
        /// assigned in order, and later rules win: world group, then the migration effect group,
        /// the music group as fallback when null, then the group for the def type, and finally the
        /// master group for the metronome.
        /// </summary>
        private AudioSource SetupPlayerForDef(BeastSoundtrackDefinition def, AudioScheduler scheduler, PlayingElement playingElement, bool withBeatRepeat = false) {
                
                if (def.clip.loadState != AudioDataLoadState.Loaded && def.clip.loadType != AudioClipLoadType.Streaming) {
                        Logging.LogError("setting up player to play ", def.ToString(), " but the clip isn't loaded yet");
                        return null;
                }
			
                var source = pool.GetSource(0.125f, withBeatRepeat);

                source.volume = def.GetNewGain();

                source.loop = false;
                source.outputAudioMixerGroup = config.AllWorldSoundsGroup;
                source.panStereo = playingElement.pan;
                source.clip = def.clip;
                switch (playingElement.migrationElement) {
                        case BeastSoundtrackDefinition.ElementEffects.AIR:
                                source.outputAudioMixerGroup = config.AirEffectGroup;
                                break;
                        case BeastSoundtrackDefinition.ElementEffects.SEA:
                                source.outputAudioMixerGroup = config.SeaEffectGroup;
                                break;
                        case BeastSoundtrackDefinition.ElementEffects.AIRANDSEA:
                                source.outputAudioMixerGroup = config.SeaAndAirEffectGroup;
                                break;
                }
                // Pitch from semitones as 2^(n/12), so 12 gives 2.0 and -12 gives 0.5.
                source.pitch = Mathf.Pow(2, def.semitoneOffset / 12f);
                if (source.outputAudioMixerGroup == null) {
                        source.outputAudioMixerGroup = config.musicMixerGroup;
                }
                if (def == config.metronome) {
                        // Metronome accent: every trigger index divisible by 4 plays at pitch 1.5.
                        if (playingElement.nextTrigger % 4 == 0) {
                                source.pitch = 1.5f;
                        }
                }

                if (def.defType == BeastSoundtrackDefinition.SoundtrackDefType.SoundEffect) {
                        source.outputAudioMixerGroup = config.sfxMixerGroup;
                }
                if (def.defType == BeastSoundtrackDefinition.SoundtrackDefType.Chord) {
                        source.outputAudioMixerGroup = config.harmonicMixerGroup;
                }
                if (def.defType == BeastSoundtrackDefinition.SoundtrackDefType.ElementDrum) {
                        source.outputAudioMixerGroup = config.elementDrumMixerGroup;
                }
                if (def.defType == BeastSoundtrackDefinition.SoundtrackDefType.SkyPiece) {
                        source.outputAudioMixerGroup = config.constellationMixerGroup;
                }

                if (def == config.metronome) {
                        source.outputAudioMixerGroup = config.MasterGroup;
                }
                return source;
        }

        /// <summary>
        /// Every part in both lists is checked on each grid point of every scheduler; CheckLoop
        /// ignores parts of other divisions.
        /// </summary>
        private void CheckPlayingLoopsForTrigger(AudioScheduler scheduler) {
                foreach (var element in playingElements) {
                        CheckLoop(scheduler, element);
                }

                foreach (var element in insertedElements) {
                        CheckLoop(scheduler, element);
                }
        }

        /// <summary>
        /// Fires a part only when its def's division matches this scheduler and its nextTrigger
        /// equals the scheduler's triggerCount. The metronome is pinned to the current count, so it
        /// sounds on each of its triggers when enableMetronome is set.
        /// </summary>
        void CheckLoop(AudioScheduler scheduler, PlayingElement playingElement) {
                var def = playingElement.def;

                if (def == config.metronome && def.barDivision == scheduler.barDivision) {
                        playingElement.nextTrigger = scheduler.triggerCount;
                }

                if (def.barDivision != scheduler.barDivision || playingElement.nextTrigger != scheduler.triggerCount || (def == config.metronome && !config.enableMetronome)) {
                        return;
                }

                if (def.clips.Count == 0) { return; }


                // Endangered beasts get a beat-repeat source from the pool, the same as beatRepeat
                // defs.
                var source = SetupPlayerForDef(def, scheduler, playingElement, def.beatRepeat || playingElement.endangered);
                if (source == null) {
                        return;
                }

                // The start time is the grid point plus the fractional delay. Example: a fraction
                // of 0.5 with 0.125 s triggers starts 62.5 ms after the point.
                double timeToFire = scheduler.nextTriggerTime + playingElement.fractionalTrigger * scheduler.triggerSize;
                // A silent part is not started, but the source is still assigned and the trigger
                // still advances.
                if (source.volume != 0) {
                        source.PlayScheduled(timeToFire);
                }

                // def.source is the source Update adjusts for volume; the coroutine clears it once
                // playback stops.
                def.source = source;

                StartCoroutine(ReleaseOwnershipWhenDonePlaying(source, def));

                // Advances by the retrigger wait, truncated to whole triggers, and tells the def
                // how many seconds remain until then. Example: a wait of 16 at 0.125 s is 2 s.
                playingElement.nextTrigger += (int)def.calculatedRetriggerWait;

                def.OnTrigger((float)((playingElement.nextTrigger - scheduler.triggerCount) * scheduler.triggerSize));
        }

        IEnumerator ReleaseOwnershipWhenDonePlaying(AudioSource source, BeastSoundtrackDefinition def) {
                while (source.isPlaying) {
                        yield return new WaitForEndOfFrame();
                }
                def.source = null;
        }

        /// <summary>
        /// Plays a clip once on the next grid point of the given division and returns a Delay for
        /// the time left until it starts, so a coroutine can yield on it. Logs and returns null
        /// when the clip is neither loaded nor streaming. Example: 120 bpm at division 4 gives 0.5
        /// s; at dspTime 3.2 the clip starts at 3.5, a delay of about 0.3 s. Exactly on a grid
        /// point, it starts at once.
        /// </summary>
        public YieldInstruction ScheduleSoundEffectAndDelay(AudioClip clip, int _barDivision) {

                if (clip.loadState != AudioDataLoadState.Loaded && clip.loadType != AudioClipLoadType.Streaming) {
                        Logging.LogError("setting up ScheduleSoundEffectAndDelay to play ", clip.ToString(), " but the clip isn't loaded yet");
                        return null;
                }
                var barDivision = Mathf.Max(1, _barDivision);
                var triggerSize = 60f / config.bpm * 4f / barDivision;
                var nextTriggerTime = AudioSettings.dspTime - (AudioSettings.dspTime % triggerSize);
                while (nextTriggerTime < AudioSettings.dspTime) {
                        nextTriggerTime += triggerSize;
                }
                var source = pool.GetSource(0.125f, false);

                source.clip = clip;
                source.PlayScheduled(nextTriggerTime);

                source.loop = false;
                return new Delay((float)(nextTriggerTime - AudioSettings.dspTime));
        }

        /// <summary>
        /// Inserts the tick to start on the next trigger and returns the same def.
        /// </summary>
        public BeastSoundtrackDefinition StartMiracleTick(BeastSoundtrackDefinition hasteTick) {
                InsertNonBeastDef(new PlayingElement(hasteTick));
                return hasteTick;
        }

        /// <summary>
        /// Removes the inserted tick by Equals against a fresh element for the same def; with no
        /// target beast on either side, the def decides.
        /// </summary>
        public BeastSoundtrackDefinition StopMiracleTick(BeastSoundtrackDefinition hasteTick) {
                insertedElements.Remove(new PlayingElement(hasteTick));
                return hasteTick;
        }

	private AudioMixerSnapshot lastSnapshot;

        /// <summary>
        /// True while the competitive soundtrack manager reports itself active; syncs, bed changes
        /// and the game transition are skipped then.
        /// </summary>
        private bool ShouldDeferToCompetitive() {
                return GameManager.instance.competitiveSoundtrackManager.IsActive();
        }
}
