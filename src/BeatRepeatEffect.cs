/*
 * Repeats short slices of incoming audio in time with the music: each sample is written into a
 * two-second ring buffer, while the output loops a slice of triggerSubdivisionBufferSize frames
 * starting at triggerStart, which jumps ahead by one beat of frames each beat. Awake sizes
 * everything from tempo and sample rate; if the music manager isn't loaded the delay line stays
 * null and audio passes through unchanged.
 */
using UnityEngine;

public class BeatRepeatEffect : MonoBehaviour
{
	private float[] delayLine;
	public float feedback = 0.5f;
	public int triggerSubdivision = 4; //THE NUMBER OF TIMES YOU WANT THE DIVISION TO HAPPEN
	private float[] microFade;

	public int writePosition;
	public int readPosition;
	public float delayLineSize;
	public int triggerRate;
	public int triggerSubdivisionBufferSize;
	public int triggerStart;
	public int currentPosition;

	private void Awake ()
	{
		if(!MusicManager.isLoaded)
		{
			return;
		}
		// Length of one beat in seconds: a four-beat bar split into sixteenths, times four. At 120
		// bpm and 48000 Hz this is 0.5 s, so triggerRate is 24000 frames and each slice 6000.
		delayLineSize = 60f / MusicManager.instance.config.bpm * 4f /  16f * 4f;

		triggerRate = (int)(delayLineSize * AudioSettings.outputSampleRate);
		triggerSubdivisionBufferSize = triggerRate / triggerSubdivision;

		microFade = new float[triggerSubdivisionBufferSize];

		for (int i = 0; i < microFade.Length; ++i ) 
		{
			microFade[i] = 1.0f;
		}
		
		// Ramps the first and last 40 envelope entries to soften clicks where a slice loops.
		int fadeIn = 40;
		for (int i = 0; i < fadeIn; ++i )
		{
			microFade[i] = Mathf.Lerp(0, 1.0f, (float)i / (float)fadeIn);
			microFade[microFade.Length - i - 1] = Mathf.Lerp(0, 1.0f, (float)i / (float)fadeIn);
		}

		delayLineSize = AudioSettings.outputSampleRate * 2;
		delayLine = new float[(int)delayLineSize];
		ClearDelayLine();
		readPosition = writePosition;
	}

	//sets everything in the delay line to zer0
	public void ClearDelayLine()
	{
		for(int i = 0; i < delayLine.Length; ++i)
		{
			delayLine[i] = 0;
		}
	}

	public void OnAudioFilterRead(float[] buffers, int channelCount)
	{
		if(delayLine == null)
		{
			return;
		}

		while(readPosition > (delayLine.Length / channelCount))
		{
			readPosition -= (delayLine.Length / channelCount);
		}

		for(int sample = 0; sample < buffers.Length / channelCount; ++sample)
		{
			for(int channel = 0; channel < channelCount; ++channel)
			{
				int bufferIndex = sample * channelCount + channel;
				delayLine[((writePosition % delayLine.Length) * channelCount) + channel] = buffers[bufferIndex];
				buffers[bufferIndex] = delayLine[((triggerStart + readPosition) * channelCount + channel) % delayLine.Length];
				buffers[bufferIndex] = buffers[bufferIndex] * microFade[readPosition];
			}

			++currentPosition; 

			if(currentPosition > triggerRate) 
				{
					currentPosition = 0;
					triggerStart = (triggerStart + triggerRate) % (delayLine.Length / channelCount);
				}

				writePosition = (writePosition + 1) % (delayLine.Length / channelCount);
				readPosition = (readPosition + 1) % (delayLine.Length / channelCount);
				readPosition = readPosition % triggerSubdivisionBufferSize;
		}
	}
}
