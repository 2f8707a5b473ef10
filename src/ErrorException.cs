/*
 * Exception type carrying only a message, passed to the base Exception.
 */
using System;

public class ErrorException : Exception {

  public ErrorException(string message) : base(message) {
  }
}
