/*
 * Tracks evenly spaced trigger times on the audio DSP clock, one step per bar division at the
 * configured tempo. The constructor snaps back to the grid and then steps forward to the first
 * grid point not before now, with triggerCount as that point's index. Callers advance it with
 * MoveToNextTrigger.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.Serialization;

public class AudioScheduler
{
    public double nextTriggerTime;
    public double triggerSize;
    public int barDivision;
    public int triggerCount;
    public AudioScheduler(int _barDivision, MusicManagerConfig config)
    {
        barDivision = Mathf.Max(1,_barDivision);
        // Four beats per bar: at 120 bpm with division 4, each step is 0.5 seconds.
        triggerSize = 60f / config.bpm * 4f / barDivision;
        nextTriggerTime = AudioSettings.dspTime - AudioSettings.dspTime % triggerSize;
        triggerCount = (int)Mathf.Floor((float)(AudioSettings.dspTime / triggerSize));
        while(nextTriggerTime < AudioSettings.dspTime)
        {
            MoveToNextTrigger();
        }
    }
    public void MoveToNextTrigger()
    {
        nextTriggerTime += triggerSize;
        triggerCount++;
    }
}
