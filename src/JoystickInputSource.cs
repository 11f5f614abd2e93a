using System;
using System.Collections.Generic;
using Rewired;

internal class JoystickInputSource : Rewired.Interfaces.IInputSource, System.IDisposable
{

#region Private Fields

    private JoystickDeviceMonitor _deviceMonitor;
    private List<IGamepadSource> _joysticks;
    private bool _isDisposed;
    
#endregion
        
#region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public JoystickInputSource(Rewired.Data.ConfigVars configVars, bool processJoysticks, bool useNativeMouse, bool useNativeKeyboard, bool useEnhancedDeviceSupport)
    {
        try
        {
            // Create the device monitor
            _deviceMonitor = new JoystickDeviceMonitor(configVars, useEnhancedDeviceSupport);
        }
        catch(System.Exception)
        {
            Dispose();
            throw;
        }
        
        // Initialize Joysticks
        _deviceMonitor.DevicesChanged += HandleDeviceChangedEvent;
        UpdateJoysticksList();
    }
    
#region Events
    private event System.Action _deviceChangedEvent;

    /// <summary>
    /// Called when a joystick is connected or disconnected.
    /// </summary>
    public event System.Action DeviceChangedEvent
    {
        add
        {
            _deviceChangedEvent += value;
        }
        remove
        {
            _deviceChangedEvent -= value;
        }
    }
    
#endregion
    
#endregion
    
#region Public Methods

    /// <summary>
    /// Not supported on this platform.
    /// </summary>
    /// <exception cref="System.NotImplementedException">not implemented</exception>
    [Rewired.CustomObfuscation(rename = false)]
    public void SystemDeviceConnected()
    {
        throw new System.NotImplementedException();
    }
    
    /// <summary>
    /// Not supported on this platform.
    /// </summary>
    /// <exception cref="System.NotImplementedException">not implemented</exception>
    [Rewired.CustomObfuscation(rename = false)]
    public void SystemDeviceDisconnected()
    {
        throw new System.NotImplementedException();
    }
    
    /// <summary>
    /// Called to apply pending device connection changes.
    /// </summary>
    [Rewired.CustomObfuscation(rename = false)]
    public void Update()
    {
        _deviceMonitor.ApplyPendingEvents();
    }
    
    /// <summary>
    /// Updates every joystick for the given update loop.
    /// </summary>
    /// <param name="updateLoop">Rewired.UpdateLoopType - The update loop.</param>
    [Rewired.CustomObfuscation(rename = false)]
    public void UpdateDevices(Rewired.UpdateLoopType updateLoop)
    {
        for(int i = 0; i < _joysticks.Count; i++) {
            _joysticks[i].UpdateDevice(updateLoop);
        }
    }
    
    /// <summary>
    /// Called after all joysticks have been updated in the current frame.
    /// </summary>
    [Rewired.CustomObfuscation(rename = false)]
    public void UpdateFinished()
    {
        for(int i = 0; i < _joysticks.Count; i++) {
            var joystick = _joysticks[i];
            if(joystick == null) continue;
            joystick.UpdateFinished();
        }
    }
    
    /// <summary>
    /// Gets the array of Joysticks.
    /// </summary>
    /// <typeparam name="T">Type of Joystick</typeparam>
    /// <returns>IList of joysticks.</returns>
    [Rewired.CustomObfuscation(rename = false)]
    public IList<T> GetJoysticks<T>() where T : class
    {
        return _joysticks as IList<T>;
    }
    
#endregion
    
#region Private Methods
    
    private void UpdateJoysticksList()
    {
        _joysticks = _deviceMonitor.GetGamepadSources();
    }

    private void HandleDeviceChangedEvent()
    {
        UpdateJoysticksList();
        if(_deviceChangedEvent != null) _deviceChangedEvent();
    }
    
#endregion
    
#region IDisposable Members

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~JoystickInputSource()
    {
        // Finalizer
        Dispose(false);
    }

    /// <summary>
    /// Disposes managed resources.
    /// </summary>
    /// <param name="disposing">If true, object is being disposed from Dispose(). If false, object is being disposed from Finalize().</param>
    protected virtual void Dispose(bool disposing)
    {
        if(_isDisposed) return; // object is already disposed

        // If not finalizing, dispose of managed objects
        if(disposing) {
            // Dispose managed resources here
            if(_deviceMonitor != null) _deviceMonitor.Dispose();
        }

        // Mark object as disposed
        _isDisposed = true;
    }

#endregion
}
