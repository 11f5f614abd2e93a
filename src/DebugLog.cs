/*
 * Logs to the Unity console; without the SDLDEBUG symbol, calls and their argument expressions
 * compile away.
 */
using System.Diagnostics;

internal static class DebugLog {
    [Conditional("SDLDEBUG")]
    public static void Log(object message) { UnityEngine.Debug.Log(message); }

    /// <summary>
    /// Logs only when condition is true.
    /// </summary>
    [Conditional("SDLDEBUG")]
    public static void LogIf(object message, bool condition) { if (condition) { UnityEngine.Debug.Log(message); } }
}
