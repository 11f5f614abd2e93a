/*
 * Forwards debug, warning and error messages to Rewired's Logger with a "[LINUXDEBUG]" prefix; the
 * Conditional attribute removes every call unless LINUXDEBUG is defined when compiling.
 */
using System.Diagnostics;
using Rewired;

internal static class LinuxDebugLog {
 	
    [Conditional("LINUXDEBUG")]
    public static void LogDebugMessage(object q) {
    	// A null message becomes empty so ToString does not throw, and only the prefix is logged.
    	if (q == null)
    		q = string.Empty;
        Logger.Log("[LINUXDEBUG] " + q.ToString());
    }
    
    [Conditional("LINUXDEBUG")]
    public static void LogWarningMessage(object q) {
    	if (q == null)
    		q = string.Empty;
        Logger.LogWarning("[LINUXDEBUG] " + q.ToString());
    }
    
    [Conditional("LINUXDEBUG")]
    public static void LogErrorMessage(object q) {
    	if (q == null)
    		q = string.Empty;
        Logger.LogError("[LINUXDEBUG] " + q.ToString());
    }
}
