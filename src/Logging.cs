using UnityEngine;
using System;
using UnityEngine.Assertions;
using Fabric.Crashlytics;

public class Logging
{
	static bool _logAll;

    static Logging()
    {
        // Verbose info and warning output only happens in debug builds or the editor; errors and
        // exceptions are logged in every build.
        _logAll = Debug.isDebugBuild || Application.isEditor;
    }

	public static void LogInfo(string text)
	{
		if (_logAll) {
			Debug.Log (text);
	        LogToAppConsole(string.Empty, text);
		}
	}

	public static void LogInfo(params object[] texts)
	{
		LogInfo (string.Concat (texts));
	}

	public static void LogWarning(string text)
	{
		if (_logAll) {
			Debug.LogWarning (text);
			LogToAppConsole("i", text);
		}
	}

	public static void LogWarning(params object[] texts)
	{
		LogWarning (string.Concat (texts));
	}

	/// <summary>
	/// The developer should make sure this cannot happen, also generally informs the developer
	/// </summary>
	public static void LogError(string text)
	{
		if (Application.isEditor)
			Debug.LogError (text);
		else
		{
			// Throwing and catching gives the exception a real stack trace, so Debug.LogException
			// reports it with one outside the editor.
			try
			{
				// throw it so it's a valid exception for crashlytics
				throw new ErrorException(text);
			}
			catch (ErrorException e)
			{
                Debug.LogException(e);
			}
			// Also adds the text to the Crashlytics log so it travels with any later crash report.
			Crashlytics.Log(text);
		}
		// shows up on the app console
		LogToAppConsole("b", text);
	}

	public static void LogError(params object[] texts)
	{
		LogError (string.Concat (texts));
	}

	/// <summary>
	/// This exception should be handled inside our software, and no crashes result
	/// </summary>
	public static void LogException(Exception e)
	{
		Debug.LogException (e);
        Crashlytics.RecordCustomException(e.GetType().ToString(), e.Message, e.StackTrace);
		LogToAppConsole("b", "EXCEPTION: " + e);
	}

	private static void LogToAppConsole(string tag, string text) {
		// Logging can run before GameManager or its debug UI exists, so lines from that time reach
		// only the Unity console.
		if (GameManager.instance != null && GameManager.instance.debugUI != null) {
			// An empty tag leaves the line unwrapped; otherwise "i" or "b" wraps it, e.g.
			// "<b>text</b>".
			if (tag != string.Empty)
				text = "<" + tag + ">" + text + "</" + tag + ">";
			GameManager.instance.debugUI.AddDebugLogLine(text);
		}
	}

}
