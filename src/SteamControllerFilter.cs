/*
 * Decides whether a controller, identified by vendor and product ID, should be ignored, using two
 * comma-separated ID lists read from environment variables. Filtering applies only when the Steam
 * API native library can be called. The first availability check probes the library once, caches
 * the result and, on success, fills both lists. Later calls reuse the cached flag and lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Debug = System.Diagnostics.Debug;
using Conditional = System.Diagnostics.ConditionalAttribute;

internal static class SteamControllerFilter
{
    private static readonly List<Rewired.PidVid> s_ignoreDevices = new List<Rewired.PidVid>();
    private static readonly List<Rewired.PidVid> s_ignoreDevicesExcept = new List<Rewired.PidVid>();
    private static bool s_isSteamAvailable;
    private static bool s_initialized;
       

    #region Static Properties

    private static bool IsSteamAvailable
    {
        get
        {
            if (s_initialized)
                return s_isSteamAvailable;
            
            // Set before probing, so a failed probe is never retried and the flag stays false.
            s_initialized = true;

            try
            {
                // The return value is discarded; availability means only that the native entry
                // point could be called without throwing.
                SteamAPI_IsSteamRunning();
                s_isSteamAvailable = true;
            }
            catch { }
            
            // ParseDeviceList reads IsSteamAvailable again, but s_initialized is already true, so
            // it gets the cached true instead of recursing.
            if (s_isSteamAvailable)
                LoadEnvironmentVariables();

            return s_isSteamAvailable;
        }
    }

    #endregion
    
    #region Fields

    private const string SteamApiLibrary = "libsteam_api";
    private const ushort ValveVendorId = 10462;
    
    #endregion

    #region DllImports (Steam API)

    [DllImport(SteamApiLibrary, EntryPoint = "SteamAPI_IsSteamRunning")]
    private static extern bool SteamAPI_IsSteamRunning();
    
    #endregion

    #region Public Methods

    internal static bool ShouldIgnoreDevice(ushort vendorId, ushort productId)
    {
        if (!IsSteamAvailable)
            return false;
        
        int count = s_ignoreDevicesExcept.Count;
        // A non-empty except list overrides s_ignoreDevices: every device is ignored unless it has
        // the Valve vendor ID (10462) or matches an except entry.
        if (count > 0)
        {
            if (vendorId == ValveVendorId)
                return false;
            
            for (int i = 0; i < count; i++)
            {
                Rewired.PidVid ids = s_ignoreDevicesExcept[i];
                if (ids.productId == productId && ids.vendorId == vendorId)
                    return false;
            }

            return true;
        }

        count = s_ignoreDevices.Count;
        for (int i = 0; i < count; i++)
        {
            Rewired.PidVid ids2 = s_ignoreDevices[i];
            if (ids2.productId == productId && ids2.vendorId == vendorId)
                return true;
        }

        return false;
    }

    internal static void Initialize()
    {
        _ = IsSteamAvailable;
    }

    internal static void LoadEnvironmentVariables()
    {
        ParseDeviceList(System.Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES"), s_ignoreDevices);
        ParseDeviceList(System.Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT"), s_ignoreDevicesExcept);
    }

    private static void ParseDeviceList(string value, List<Rewired.PidVid> list)
    {
        if (!IsSteamAvailable)
            return;

        // Clearing first makes a reload replace the previous entries instead of appending to them.
        list.Clear();
        if (string.IsNullOrEmpty(value))
            return;

        string[] split = value.Split(',');
        if (split.Length == 0)
            return;
            
        for (int i = 0; i < split.Length; i++)
        {
            string str = split[i];
            // For example, "0x28de:0x1142" becomes "28de1142". The last four hex digits ("1142")
            // are passed as the first constructor argument and the first four ("28de") as the
            // second. Entries that do not end up as exactly eight hex digits are skipped.
            str = Regex.Replace(str, "0x", "");
            str = Regex.Replace(str, "[^a-fA-F0-9]", "");
            
            if (string.IsNullOrEmpty(str) || str.Length != 8)
                continue;

            Rewired.PidVid ids;
            try
            {
                ids = new Rewired.PidVid(ushort.Parse(str.Substring(4, 4), NumberStyles.AllowHexSpecifier), ushort.Parse(str.Substring(0, 4), NumberStyles.AllowHexSpecifier));
            }
            catch (Exception)
            {
                continue;
            }
            list.Add(ids);
        }
    }
    #endregion
    
    /// <summary>
    /// Calls to this method are removed unless the DEBUG_THIS symbol is defined.
    /// </summary>
    [Conditional("DEBUG_THIS")]
    private static void DebugLog(object message)
    {
        Rewired.Logger.Log(message, true);
    }
}
