using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;

public class WeightManager : MonoBehaviour
{
    /////////////////////////////////////////////////////////////////////
    //
    // Measurement
    //
    /////////////////////////////////////////////////////////////////////
    
    // This section deals with measuring weight
    // General design:
    //     * every new weight appends to a list of samples containing weight and time
    //     * every frame we take all the samples in the last X seconds and calculate the average
    //     * if too many (configureable) outliers, drop samples until we are within threshold
    //     * if any left, this is settledReading, and set lastSettledReadingTime to the current time
    //     * otherwise if (time - lastSettledReadingTime) > nonSettledReadingTimeTilWobble we know we're
    //           unstable. so we should currently not be measuring a specific weight (we're touching the scale, or
    //           difficult scale)
    
    public static float     settledInterval                       = 800f;       // how far from the average a sample may be before it counts as an outlier
    public static float     settledWindowDuration                 = 0.2f;       // for each frame, collect all samples within last X seconds
    public static float     steadyWeightDriftThreshold            = 10f;
    public static float     fullWindowDuration                    = 10f;

    /////////////////////////////////////////////////////////////////////
    //
    // Measurement - Settling not in Window
    //
    //     * if there's no settled reading and there haven't been any settled readings for a while,
    //           start resettling colour (aka unstable weight)
    //
    /////////////////////////////////////////////////////////////////////
    
    public static float     wobbleThreshold                           = 500f;      // must be this near the target weight to not be 'unstable'
    public static float     halfMinBlockWeight                        = 100f;
    public static float     wrongPieceThreshold                       = 300f;      // go wrong colour if more than this heavier than placed weight or spotcheck weight
    public static float     errorsProportionAllowedInSettledWindow    = 0.2f;
    public static float     nonSettledReadingTimeTilWobble            = 0.3f;
    public static float     nonSettledReadingTimeTilUnplace           = 0.1f;      // in quite a few cases we'll have changed colour before this happens (accepted):
                                                                                   //                   colour goes from red to settling
                                                                                   //                   colour goes from red to unstable (if scale doesn't update it is complete)
                                                                                   //                   colour goes from yellow to unstable (same as red)
    [System.Serializable]
    public struct WeightSample {
        public int weight;
        public float time;

        public WeightSample(int weight, float time) { this.weight = weight; this.time = time; }
        
        public override string ToString() {
            return String.Format("[WeightSample {0} {1}]", weight, time);
        }
    }

    [System.Serializable]
    public struct MaybeWeightSample {
        public float? weight;
        public float time;

        public MaybeWeightSample(float? weight, float time) { this.weight = weight; this.time = time; }
        
        public override string ToString() {
            return String.Format("[MaybeWeightSample {0} {1}]", weight, time);
        }
    }

    public List<WeightSample> fullWindow = new List<WeightSample>(2000);
    public List<MaybeWeightSample> settledWindow = new List<MaybeWeightSample>(20);
    public List<MaybeWeightSample> longSettledWindow = new List<MaybeWeightSample>(50);

    public float liveReading = Single.NegativeInfinity;
    public float? zeroWeight;

    public float? steadyWeight;
    public float? settledReading;
    public float? longSettledReading;
    public float lastSettledReadingTime;

    // fake readings sent while running in the editor
    public int debugMinWeight;
    public int debugMaxWeight;
    public int debugSamples;
    public bool debugSendWeight;

    /////////////////////////////////////////////////////////////////////
    //
    // Colour
    //
    /////////////////////////////////////////////////////////////////////

    //
    // LIVE WEIGHT COLLAPSING
    //
    // Working while a piece is placed (in both Placing State and Thinking State)
    //
    // If your current weight differs from what it should be
    // for this player's turn by more than this amount (accounting
    // for error in reading), collapse.
    // 
    public static float     liveWeightCollapse = 1000f;
    // 
    // While collapsed, the live weight must be within this of the
    // steady weight before the collapse is resolved.
    //
    public static float     liveWeightUnCollapse = 700f;
    
    // there is a delay after testers have drawn up a card that it seems they are still drawing up
    public static float     windowAfterDoneDrawingUpCardToIgnoreOverWeight = 0.5f;
    public static float     timeTilCollapsingFromOverWeightDespiteMaybeDrawingUp = 0.5f;

    private bool unstable;
    private float oldTime;
    
    public void FixedUpdate() {
        // In debug mode, update the list of debug samples
        if (debugSendWeight && Application.isEditor) {
            // Editor only: each step adds debugSamples random weights from debugMinWeight up to
            // but not including debugMaxWeight.
            int[] newSamples = new int[debugSamples];
            for (int i = 0; i < debugSamples; i++) {
                newSamples[i] = Random.Range(debugMinWeight, debugMaxWeight);
            }

            OnNewWeightData(newSamples);
        }
        
        var time = Time.realtimeSinceStartup;
        
        // Walks back to the newest sample older than fullWindowDuration and drops it with
        // everything before it, which relies on fullWindow being in time order. It runs even while
        // disconnected, so stale samples still age out.
        for (int i = fullWindow.Count - 1; i >= 0; i--) {
            WeightSample ws = fullWindow[i];
            if (time - ws.time > fullWindowDuration) {
                fullWindow.RemoveRange(0, i + 1);
                break;
            }
        }

        // Debug samples are injected and the window is trimmed before this check, so both happen
        // while disconnected.
        if (!GameManager.instance.bluetooth.connected) { return; }

        // Don't start processing until we get our first readings
        if (!fullWindow.Any()) { return; }
        
        // How long has it been since we checked our scales?
        // Due to vsync this could be >= 1 frame. So far settling hasn't been
        // 'hugely' dependant on the size of the actual refresh rate.         
        var deltaTime = time - oldTime;
        if (deltaTime >= settledWindowDuration) { 
            Logging.LogWarning("deltaTime exceeds windowDuration, extending");
        }

        bool emptySettled;
        // The window is widened by the time since the previous step, so a long frame leaves no
        // samples unchecked. On the first pass oldTime is 0, so the window spans the whole
        // fullWindow.
        settledReading = GenerateSettledWeight(time, fullWindow, settledWindowDuration + deltaTime, errorsProportionAllowedInSettledWindow, settledInterval, out emptySettled);
        if (settledReading.HasValue) { lastSettledReadingTime = time; }

        bool emptyLongSettled;
        // The long reading uses a 0.5 s window, 10% outliers and a 200 spread, so it is stricter
        // and slower to form than settledReading.
        longSettledReading = GenerateSettledWeight(time, fullWindow, 0.5f + deltaTime, 0.1f /* default */, 200f /* default */, out emptyLongSettled);
        if (longSettledReading.HasValue && steadyWeight.HasValue && Mathf.Abs(longSettledReading.Value - steadyWeight.Value) < wobbleThreshold) {
            // Drifts steadyWeight by 0.1% of the gap per step, and only while the long reading is
            // within wobbleThreshold. For example, 2000 pulled toward 2100 moves to 2000.1. A real
            // piece change is left to UpdateSteadyWeight.
            steadyWeight = Mathf.Lerp(steadyWeight.Value, longSettledReading.Value, 0.001f);
            // After UpdateSteadyWeight adds a piece weight, the first long reading within
            // halfMinBlockWeight replaces the estimate outright. After that the slow drift
            // resumes.
            if (setSteadyWeight && Mathf.Abs(longSettledReading.Value - steadyWeight.Value) < halfMinBlockWeight) {
                setSteadyWeight = false;
                steadyWeight = longSettledReading.Value;
            }
        }

        // The first long settled reading after start becomes the zero weight.
        if (!zeroWeight.HasValue && longSettledReading.HasValue) {
            zeroWeight = longSettledReading;
            Logging.LogInfo("setting zero weight: ", zeroWeight);
        }
        
        // This is a hard case to solve. steadyWeight has been correct up until now
        // so if the scale is broken this should remain and diff should be big
        if (GameManager.instance.state == GameManager.State.GamePiecePlayed || GameManager.instance.state == GameManager.State.GamePiecePresented) {
            // handle via placing
        } else if (GameManager.instance.state == GameManager.State.GameBeforePiece && GameManager.instance.turn >= 1) {
            // no need to fix + don't want colour changes when do first readings after swap
        } else {
            // Outside placing, a long reading more than halfMinBlockWeight below zero means the
            // zero was taken with something on the scale. Zero and steady both restart from the
            // lower reading.
            if (longSettledReading.HasValue && zeroWeight.HasValue && longSettledReading < zeroWeight - halfMinBlockWeight) {
                Logging.LogInfo("detecting that zero weight was wrong. prev zero weight: ", zeroWeight, " longSettled:", longSettledReading);
                zeroWeight = longSettledReading;
                steadyWeight = zeroWeight;
            }
        }
        
        // After OnResetGame or SetZeroWeight clears steadyWeight, it restarts from the empty-scale
        // weight.
        if (!steadyWeight.HasValue && zeroWeight.HasValue) {
            steadyWeight = zeroWeight;
        }
        
        // DrawUpAtStart counts as out of game, so only zero drift correction runs then, and in
        // NotZeroStart not even that.
        if (GameManager.instance.IsInGame() && GameManager.instance.state != GameManager.State.DrawUpAtStart) {
            DoInGameUpdate(time, emptySettled);
        } else {
            if (GameManager.instance.state != GameManager.State.NotZeroStart) {
                CorrectForZeroWeightDrift();
            }
        }
        
        // Raised every step once connected and holding samples, even when none of the derived
        // values exist.
        if (onWeightUpdate != null) { this.onWeightUpdate(liveReading, settledReading, longSettledReading, zeroWeight, steadyWeight); }

        oldTime = time;
    }

    /////////////////////////////////////////////////////////////////////
    //
    // Colour
    //
    /////////////////////////////////////////////////////////////////////
    
    public bool overWeightDespiteMaybeDrawingUp;
    public float firstOverWeightDespiteMaybeDrawingUpTime;
    public float lastCouldBeDrawingUpACardTime;
    
    // there's a number of special cases this function doesn't cover
    private void DoInGameUpdate(float time, bool emptySettled) {
        // can't do anything without a steady weight
        // (it's okay to have passed the NotStable test and not have a steady weight, if we didn't know the zero weight)
        if (!steadyWeight.HasValue) { return; }

        // Drawing up counts while the turn step is DrawUp or the top stack entry is an ad-hoc
        // draw-up, and for windowAfterDoneDrawingUpCardToIgnoreOverWeight seconds after.
        bool maybeDrawingUpACard = GameManager.instance.withCards && (GameManager.instance.turnStepManager.turnStep == TurnStepManager.TurnStep.DrawUp || GameManager.instance.stackManager.TopIsAdHocDrawUpStackEntry());
        if (maybeDrawingUpACard) { lastCouldBeDrawingUpACardTime = time; }
        bool recentDrawingUpACard = maybeDrawingUpACard || time < lastCouldBeDrawingUpACardTime + windowAfterDoneDrawingUpCardToIgnoreOverWeight;

        // This local shadows the field of the same name. The field keeps its value across steps,
        // so the end of this method can time how long the over weight has lasted.
        var overWeightDespiteMaybeDrawingUp = false;

        /////////////////////////////////////////////////////////////////////
        
        StackEntry maybeEntryToPlace = GameManager.instance.stackManager.AttemptGetPieceStackEntryToPlace();
        // Placement logic needs both the presented state and a piece entry; otherwise the general
        // stability checks below apply.
        if (GameManager.instance.state == GameManager.State.GamePiecePresented && maybeEntryToPlace != null) {
            PieceManager.PieceData pieceData = maybeEntryToPlace.pieceStackEntry.maybePieceData;
            
            // For example, steadyWeight 2000 and a piece weighing 250 give a target of 2250.
            var targetWeight = pieceData.weight + steadyWeight.Value;
            
            if (!GameManager.instance.collapseManager.collapsed) {
                if (GameManager.instance.piecePlacementManager.placementTimerRunning) {
                    // one problem is that this doesn't really tell us when someone has accepted they are presenting, since
                    // the placement manager is set to run for a while after they stop pressing
                    if (!settledReading.HasValue) {
                        // emptySettled means no samples came in recently, so a silent scale does
                        // not cancel the placement. Only a scale that is still sending but
                        // unsettled for nonSettledReadingTimeTilUnplace does.
                        if (time > lastSettledReadingTime + nonSettledReadingTimeTilUnplace && !emptySettled) {
                            GameManager.instance.piecePlacementManager.CancelPlacedTimer();
                            Logging.LogInfo("cancel placed nonsettled. settledReading: ", settledReading, " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time, " deltaTime:", Time.deltaTime);

                        }
                    } else {
                        // Cancels beyond 150 from the target, while starting needs to be within
                        // 100. A reading between the two neither starts nor cancels the timer.
                        if (Mathf.Abs(targetWeight - settledReading.Value) > halfMinBlockWeight * 1.5f) {
                            GameManager.instance.piecePlacementManager.CancelPlacedTimer();
                            Logging.LogInfo("cancel placed wrong. settledReading: ", settledReading, " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                        } // don't cancel if settled at wrong weight as will do a cal check when set back on the scale
                    }

                    if (Mathf.Abs(targetWeight - liveReading) > liveWeightCollapse) {
                        Logging.LogInfo("cancel using live weight",  " time:", time);
                        GameManager.instance.piecePlacementManager.CancelPlacedTimer();
                    }
                } else if (settledReading.HasValue && Mathf.Abs(targetWeight - settledReading.Value) < halfMinBlockWeight) {
                    Logging.LogInfo("start placed. settledReading: ", settledReading, " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                    GameManager.instance.piecePlacementManager.StartPlacedTimer();
                }

                // Fires only when the long reading is more than wrongPieceThreshold from both the
                // stack without the piece and the stack with it. With steady 2000 and target 2250,
                // that means below 1700 (under) or above 2550 (over). Between needs a piece
                // heavier than twice wrongPieceThreshold.
                if (longSettledReading.HasValue && Mathf.Abs(longSettledReading.Value - steadyWeight.Value) > wrongPieceThreshold
                                                && Mathf.Abs(longSettledReading.Value - targetWeight) > wrongPieceThreshold) {
                    if (longSettledReading < steadyWeight) {
                        Logging.LogInfo("collapsing under. longSettledReading: ", longSettledReading, " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                        GameManager.instance.collapseManager.StartCollapse(CollapseType.PlacingSteadyUnder);
                    } else if (longSettledReading > steadyWeight && longSettledReading < targetWeight && time > lastSettledReadingTime + 3/*sec*/) {
                        Logging.LogInfo("collapsing between. longSettledReading: ", longSettledReading, " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                        GameManager.instance.collapseManager.StartCollapse(CollapseType.PlacingSteadyBetween);
                    } else if (longSettledReading > targetWeight) {
                        Logging.LogInfo("collapsing over. longSettledReading: ", longSettledReading, " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                        GameManager.instance.collapseManager.StartCollapse(CollapseType.PlacingSteadyOver);
                    }
                }

                // Compares live weight to the steady weight only, not the target. A drop of more
                // than liveWeightCollapse below the stack collapses even mid-placement.
                if (steadyWeight - liveWeightCollapse > liveReading) {    // far more predictable but doesn't take props into account
                    Logging.LogInfo("collapsing using live weight. live weight:", liveReading, " time:", time);
                    GameManager.instance.collapseManager.StartCollapse(CollapseType.PlacingLiveUnder);
                }
            } else {
                // While collapsed, a settled reading within wrongPieceThreshold of either the
                // stack or the stack plus piece resolves the collapse, unless live weight is still
                // more than liveWeightCollapse under. Otherwise the collapse type follows where
                // the reading sits.
                if (settledReading.HasValue) {
                    // If they have accepted the weight at the wrong position, keep it wrong until get the green line
                    if (Mathf.Abs(settledReading.Value - steadyWeight.Value) < wrongPieceThreshold) {
                        if (!(steadyWeight - liveWeightCollapse > liveReading)) {
                            Logging.LogInfo("resolving collapse. settledReading: ", (settledReading.HasValue ? settledReading.ToString() : "n/a"), " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                            GameManager.instance.collapseManager.EndCollapse();
                        }
                    } else if (Mathf.Abs(settledReading.Value - targetWeight) < wrongPieceThreshold) {
                        if (!(steadyWeight - liveWeightCollapse > liveReading)) {
                            Logging.LogInfo("resolving collapse. settledReading: ", (settledReading.HasValue ? settledReading.ToString() : "n/a"), " steadyWeight:", steadyWeight, " targetWeight:", targetWeight, " time:", time);
                            GameManager.instance.collapseManager.EndCollapse();
                        }
                    }
                    else if (settledReading < steadyWeight) {
                        GameManager.instance.collapseManager.UpdateCollapseType(CollapseType.PlacingSteadyUnder);
                    } else if (settledReading > steadyWeight
                                               && settledReading < targetWeight) {
                        GameManager.instance.collapseManager.UpdateCollapseType(CollapseType.PlacingSteadyBetween);
                    } else if (settledReading > targetWeight) {
                        GameManager.instance.collapseManager.UpdateCollapseType(CollapseType.PlacingSteadyOver);
                    }
                } else {
                    if (steadyWeight - liveWeightCollapse > liveReading) {
                        GameManager.instance.collapseManager.UpdateCollapseType(CollapseType.PlacingLiveUnder);
                    }
                }
            }
        } else {
            if (!settledReading.HasValue) {
                // Goes Unstable after nonSettledReadingTimeTilWobble without a settled reading. It
                // doesn't when the window was empty, because then the scale stopped sending rather
                // than the weight moved.
                if (!emptySettled && !GameManager.instance.collapseManager.collapsed && time > lastSettledReadingTime + nonSettledReadingTimeTilWobble) {
                    Logging.LogInfo(String.Format("unstable. settledReading: {0} steadyWeight:{1}, ({2} - {3}). window size: {4} deltaTime: {5} time:" + time, settledReading.HasValue ? settledReading.ToString() : "n/a", steadyWeight, steadyWeight - wobbleThreshold, steadyWeight + wobbleThreshold, settledWindow.Count, Time.deltaTime));
                    GameManager.instance.collapseManager.StartCollapse(CollapseType.Unstable);
                }
            } else if (Mathf.Abs(settledReading.Value - steadyWeight.Value) > wobbleThreshold) {
                if (!GameManager.instance.collapseManager.collapsed) {
                    if (settledReading > steadyWeight) {
                        // Extra weight during a draw-up is flagged here rather than collapsed. The
                        // timer at the end of the method collapses it if it lasts.
                        if (!recentDrawingUpACard) {
                            Logging.LogInfo(String.Format("collapsing StableOver. settled reading out wobbleThreshold. settledReading: {0} steadyWeight:{1}, ({2} - {3}) time:" + time, settledReading.HasValue ? settledReading.ToString() : "n/a", steadyWeight, steadyWeight - wobbleThreshold, steadyWeight + wobbleThreshold));
                            GameManager.instance.collapseManager.StartCollapse(CollapseType.StableOver);
                        } else {
                            overWeightDespiteMaybeDrawingUp = true;
                            Logging.LogInfo(String.Format("would be collapsing if not for draw up. settled reading out wobbleThreshold. settledReading: {0} steadyWeight:{1}, ({2} - {3}) time:" + time, settledReading.HasValue ? settledReading.ToString() : "n/a", steadyWeight, steadyWeight - wobbleThreshold, steadyWeight + wobbleThreshold));
                        }
                    } else {
                        Logging.LogInfo(String.Format("collapsing StableUnder. settled reading out wobbleThreshold. settledReading: {0} steadyWeight:{1}, ({2} - {3}) time:" + time, settledReading.HasValue ? settledReading.ToString() : "n/a", steadyWeight, steadyWeight - wobbleThreshold, steadyWeight + wobbleThreshold));
                        GameManager.instance.collapseManager.StartCollapse(CollapseType.StableUnder);
                    }
                } else {
                    if (settledReading > steadyWeight) {
                        GameManager.instance.collapseManager.UpdateCollapseType(CollapseType.StableOver);
                    } else {
                        GameManager.instance.collapseManager.UpdateCollapseType(CollapseType.StableUnder);
                    }
                }
            } else if (GameManager.instance.collapseManager.collapsed) {
                // stay collapsed while the live weight is still well under or over the steady weight
                if (!(steadyWeight - liveWeightUnCollapse > liveReading) && !(steadyWeight + liveWeightUnCollapse < liveReading)) {
                    // Ends the collapse only once live weight is within liveWeightUnCollapse of
                    // steady, e.g. 2300 to 3700 for a steady weight of 3000. This band is narrower
                    // than the liveWeightCollapse band that started it.
                    Logging.LogInfo(String.Format("cancelling. settledReading: {0} steadyWeight:{1}, ({2} - {3}) time:" + time, settledReading.HasValue ? settledReading.ToString() : "n/a", steadyWeight, steadyWeight - wobbleThreshold, steadyWeight + wobbleThreshold));
                    GameManager.instance.collapseManager.EndCollapse();
                }
            }
            
            // only bother with live under when definitely resolved to stable
            if (!settledReading.HasValue && !GameManager.instance.collapseManager.collapsed && steadyWeight - liveWeightCollapse > liveReading) {
                Logging.LogInfo("collapsing using under live weight. live weight:", liveReading, " time:", time);
                GameManager.instance.collapseManager.StartCollapse(CollapseType.LiveUnder);
            } else if (!settledReading.HasValue && !GameManager.instance.collapseManager.collapsed && steadyWeight + liveWeightCollapse < liveReading) {
                // Live over is deferred while drawing up, in the same way as the settled over
                // case.
                if (!recentDrawingUpACard) {
                    Logging.LogInfo("collapsing using over live weight. live weight:", liveReading, " time:", time);
                    GameManager.instance.collapseManager.StartCollapse(CollapseType.LiveOver);
                } else {
                    overWeightDespiteMaybeDrawingUp = true;
                    Logging.LogInfo("would be collapsing using over live weight if not maybe drawing up. live weight:", liveReading, " time:", time);
                }
            }
        }

        // The first over-weight step records the time. Once the over weight has lasted
        // timeTilCollapsingFromOverWeightDespiteMaybeDrawingUp seconds, LiveOver is started on
        // every further over-weight step. Any step without over weight resets this.
        if (overWeightDespiteMaybeDrawingUp) {
            if (!this.overWeightDespiteMaybeDrawingUp) {
                this.firstOverWeightDespiteMaybeDrawingUpTime = time;
                this.overWeightDespiteMaybeDrawingUp = true;
            } else if (this.firstOverWeightDespiteMaybeDrawingUpTime < (time - timeTilCollapsingFromOverWeightDespiteMaybeDrawingUp)) {
                GameManager.instance.collapseManager.StartCollapse(CollapseType.LiveOver);
            }
        } else {
            this.overWeightDespiteMaybeDrawingUp = false;
        }
    }
    
    private void CorrectForZeroWeightDrift() {
        // Zero weight drifts the same way as steadyWeight, 0.1% per step and only within
        // wobbleThreshold, so a placed object does not pull it.
        if (longSettledReading.HasValue && zeroWeight.HasValue && Mathf.Abs(longSettledReading.Value - zeroWeight.Value) < wobbleThreshold) {
            zeroWeight = Mathf.Lerp(zeroWeight.Value, longSettledReading.Value, 0.001f);
        }
    }

    /////////////////////////////////////////////////////////////////////
    //
    // Monobehaviour
    //
    /////////////////////////////////////////////////////////////////////

    private void OnEnable() {
        GameManager.instance.onResetGame += OnResetGame;
        GameManager.instance.onInit += Init;
    }

    private void Init() {
        GameManager.instance.bluetooth.onNewWeightData += OnNewWeightData;
    }

    private void OnDisable() {
        GameManager.instance.onInit -= Init;
        GameManager.instance.onResetGame -= OnResetGame;
    }
    
    private void OnNewWeightData(IList<int> weights) {
        var time = Time.realtimeSinceStartup;
        
        if (fullWindow.Any()) {
            float lastTime = fullWindow[fullWindow.Count - 1].time;
            float deltaSinceLast = time - lastTime;
            // After half a second or more of silence, all new samples share the arrival time
            // instead of being spread over the gap.
            if (deltaSinceLast < 0.5f) {
                // spread it throughout the dead time
                float deltaPerNewSample = deltaSinceLast / weights.Count;
                for (int i = 0, n = weights.Count; i < n; i++) {
                    int weight = weights[i];
                    fullWindow.PushLast(new WeightSample(weight, lastTime + (i + 1) * deltaPerNewSample));
                }
            } else {
                // probably was a pause
                foreach (var weight in weights) {
                    fullWindow.PushLast(new WeightSample(weight, time));
                }
            }
        } else {
            foreach (var weight in weights) {
                fullWindow.PushLast(new WeightSample(weight, time));
            }
        }

        // weights must hold at least one value; the newest one becomes liveReading.
        this.liveReading = weights[weights.Count - 1];
    }
    
    /////////////////////////////////////////////////////////////////////
    //
    // Game
    //
    /////////////////////////////////////////////////////////////////////
    
    private void OnResetGame() {
        // The next FixedUpdate re-seeds this from zeroWeight.
        steadyWeight = null;
    }

    /////////////////////////////////////////////////////////////////////
    //
    // Events
    //
    /////////////////////////////////////////////////////////////////////

    public delegate void OnWeightUpdate(float liveReading, float? settledReading, float? longSettledReading, float? zeroWeight, float? steadyWeight);
    public event OnWeightUpdate onWeightUpdate;

    /////////////////////////////////////////////////////////////////////
    //
    // Utilities
    //
    /////////////////////////////////////////////////////////////////////
    
    public string PrintableFullWindow() {
        var output = "[";
        foreach (var entry in fullWindow) {
            output += String.Format("{{{0}:{1}}}", entry.time, entry.weight) + ",";
        }
        // Strips the trailing comma; with no samples the result is "[]".
        output = output.TrimEnd(',');
        output += "]";
        return output;
    }
    
    /// <summary>
    /// Averages the recent samples into one reading, or returns null when too many stray more than
    /// settledInterval from the average. Samples must be in time order, because both scans stop at
    /// the first sample that is too old. emptyWindow is true only when no sample falls inside three
    /// times windowDuration.
    /// </summary>
    private float? GenerateSettledWeight(float time, IList<WeightSample> samples, float windowDuration, float errorProportion, float settledInterval, out bool emptyWindow) {
        emptyWindow = false;
        
        if (!samples.Any()) {
            emptyWindow = true;
            return null;
        }
        
        var weights = new List<float>(50);

        // filter out those well outside the window
        for (int i = samples.Count - 1; i >= 0; i--) {
            var sample = samples[i];
            if (time - sample.time < windowDuration) {
                weights.Insert(0, sample.weight);
            } else {
                break;
            }
        }

        // if blocked and unblocked settled/unsettled clock will have reset meaning we need to wait to get a reading.
        // what we can do instead is increase the window and if over a threshold time without a successful reading
        // show unstable as the loading circle is close enough to show the scale is recovering
        if (!weights.Any()) {
            for (int i = samples.Count - 1; i >= 0; i--) {
                var sample = samples[i];
                // Only reached when nothing arrived inside windowDuration. Tripling it lets a
                // short gap in the stream still give a reading instead of resetting the settled
                // clock.
                if (time - sample.time < windowDuration * 3) {
                    weights.Insert(0, sample.weight);
                } else {
                    break;
                }
            }
        }
        
        if (!weights.Any()) { emptyWindow = true; return null; }
        
        
        // returns all within the interval after we have thrown away X amount (as a proportion of the set size) of the samples
        var ave = weights.Average(s => s);
        var outliers = weights.Count(s => Mathf.Abs(ave - s) > settledInterval);
        
        // Rounds to the nearest whole number. With errorProportion 0.2, a 12-sample window allows
        // 2 outliers. Two samples give 0.4, which rounds to 0, so the loop never runs and the
        // method returns null however steady they are.
        var allowedOutliers = Mathf.RoundToInt(errorProportion * weights.Count);
        for (int i = 0; i < allowedOutliers; i++) {
            // Stop once every sample is an outlier. This also keeps the Where below non-empty,
            // since Average on an empty sequence throws.
            if (outliers >= weights.Count) { break; }
        
            // Each pass re-centres on the average of the samples near the previous average, then
            // recounts outliers against the full list. For example, 10 samples with one spike
            // allow 2 outliers, so the first pass returns the mean of the other 9.
            IEnumerable<float> newWeights = weights.Where(s => Mathf.Abs(ave - s) <= settledInterval);
            if (outliers <= allowedOutliers) {
                ave = newWeights.Average(ws => ws);
                return ave;
            }
        
            ave = newWeights.Average(ws => ws);
            outliers = weights.Count(s => Mathf.Abs(ave - s) > settledInterval);
        }
        
        return null;
    }

    /////////////////////////////////////////////////////////////////////
    //
    // Utilities
    // 
    /////////////////////////////////////////////////////////////////////

    public void UpdateSteadyWeight(int pieceWeight) {
        // steadyWeight must exist; otherwise the piece weight is dropped and logged as an error,
        // but only outside the editor.
        if (!steadyWeight.HasValue) {
            if (!Application.isEditor) {
                Logging.LogError("UpdateSteadyWeight but !steadyWeight.HasValue");
            }
            return;
        }
        
        steadyWeight += pieceWeight;
        Logging.LogInfo("Update steady weight to ", steadyWeight.Value, " (adding ", pieceWeight, ")", " time:", Time.realtimeSinceStartup);

        // Lets the next long reading within halfMinBlockWeight replace the estimate outright.
        setSteadyWeight = true;
    }
    
    public void SetZeroWeight() {
        
        bool ignoreEmptyOne;
        // Uses the plain settled window without a deltaTime margin. If that can't settle, the raw
        // mean of the last settledWindowDuration seconds is used. With no such samples, zeroWeight
        // keeps its old value.
        var weightMaybe = GenerateSettledWeight(Time.realtimeSinceStartup, fullWindow, settledWindowDuration, errorsProportionAllowedInSettledWindow, settledInterval, out ignoreEmptyOne);
        // outside game so don't check settledreading -- it might not be set and this should be one of the first readings
        if (weightMaybe is float weightFloat) {
            zeroWeight = weightFloat;
        } else {
            Logging.LogError("not stable, zero weight might be wrong", " time:", Time.realtimeSinceStartup);
            
            if (fullWindow.Any(ws => Time.realtimeSinceStartup - ws.time < settledWindowDuration)) {
                zeroWeight = (float)fullWindow.Where(ws => Time.realtimeSinceStartup - ws.time < settledWindowDuration).Average(ws => ws.weight);
            }
        }

        // Cleared so that the next FixedUpdate restarts steadyWeight from the new zero.
        steadyWeight = null;
    }

    public enum CollapseType { 
        PlacingSteadyUnder, PlacingSteadyBetween, PlacingSteadyOver, PlacingLiveUnder, // works if we know we're placing a block
        Unstable, StableOver, StableUnder, LiveUnder, LiveOver, // for these we don't know if the player is stabilising the scale
        Unknown
    }

    public bool setSteadyWeight = false;
    
}
