/*
 * Static triggers for exercising error reporting: an uncaught exception, a silently caught one, a
 * logged error, a logged exception, a forced Crashlytics crash, and unbounded memory growth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric.Crashlytics;
using UnityEngine;

public class ErrorTesting {

  public static void ThrowException() {
    throw new SystemException("Test exception thrown");
  }

  public static void ThrowAndCatchException() {
    try {
      throw new SystemException("Text exception thrown and caught, but not logged");
    } catch (SystemException) {
    }
  }

  public static void FillMemory() {
    GameManager.instance.StartCoroutine(FillMemoryCoroutine());
  }

  public static void LogError() {
    Logging.LogError("Test error");
  }

  public static void LogException() {
    try {
      throw new SystemException("Text exception thrown and caught");
    } catch (SystemException exception) {
      Logging.LogException(exception);
    }
  }

  public static void Crash() {
    Crashlytics.Crash();
  }

  /// <summary>
  /// Adds a 10,000,000-int array, about 40 MB, every frame without end; the list keeps each one
  /// reachable so none can be collected.
  /// </summary>
  static IEnumerator FillMemoryCoroutine() {
    var list = new List<int[]>();
    while (true) {
      list.Add(new int[10000000]);
      yield return null;
    }
  }
}
