/*
 * Shows live joystick data on Linux in a text element. Start checks the platform, gets the
 * joystick input source, hooks device connect and disconnect events, and loads the device list.
 * Each Update polls input, uses the plus and minus keys to step through the list, keeps one device
 * polling, and rebuilds the screen text from that device. Device events only clear state and set a
 * flag, so the list is refetched on the next Update. If any Start check fails, Update does
 * nothing; OnDestroy stops polling the last watched device.
 */
using UnityEngine;
using Rewired;
using Rewired.Utils;
using System;
using System.Collections.Generic;
using Rewired.Interfaces;
using Rewired.Internal;
using Rewired.Platforms;
using Logger = Rewired.Logger;
using GUIText = Rewired.Internal.GUIText;

internal sealed class LinuxJoystickIdentifier : IElementIdentifierTool {

   private GUIText text;
   /// <summary>
   /// Text buffer that every Update clears and rebuilds, that Print appends to, and that is copied
   /// to the text element at the end.
   /// </summary>
   private string s;

   /// <summary>
   /// Index into devices; key presses can push it out of range for a moment before Update wraps it
   /// back.
   /// </summary>
   private int deviceIndex = 0;
   private JoystickInputSource inputSource;
   private IGamepadSource currentDevice;
   /// <summary>
   /// Compared with its value from the previous frame, so a different device at the same index
   /// still counts as a switch.
   /// </summary>
   private Guid currentDeviceInstanceGuid;
   private IList<IGamepadSource> devices;

   private bool sskAudit = false;
   /// <summary>
   /// Set by device events and consumed by the next Update, which refetches the list there.
   /// </summary>
   private bool updateDeviceList = false;
   /// <summary>
   /// Set only when every Start check passes.
   /// </summary>
   private bool started = false;

   #region IElementIdentifierTool Implementation

   public void Initialize(GUIText text) {
      this.text = text;
   }

   public void Start() {
      if(ReInput.isEditor && UnityTools.editorPlatform != EditorPlatform.Linux) {
         Logger.LogError("Linux Element Identifier cannot be run on this editor platform.");
         return;
      }

      if(ReInput.currentPlatform != Platform.Linux) {
         Logger.LogError("Linux Element Identifier cannot be run on this platform.");
         return;
      }
      // The cast gives null when the primary input source is not a JoystickInputSource.
      inputSource = ReInput.primaryInputManager.inputSource as JoystickInputSource;
      if(inputSource == null) {
         Logger.LogError("Unable to initialize Raw Input! You must add a Rewired Input Manager to the scene and set the input mode to Raw Input.");
         return;
      }
      ReInput.primaryInputManager.SystemDeviceConnectedEvent += OnSystemDeviceConnected;
      ReInput.primaryInputManager.SystemDeviceDisconnectedEvent += OnSystemDeviceDisconnected;
      UpdateDeviceList();
      // Set last, so Update runs only after the events are hooked and the list is loaded.
      started = true;
   }

   public void Update() {
      if(!started) return;

      inputSource.Update();

      s = "Linux Joystick Element Identifier\n\n";
      // Shown at once because Update returns early when no devices are listed, and this header is
      // then the only text.
      text.text = s;

      // Taken before the key handling so a change of index or device can be detected afterwards.
      int startIndex = deviceIndex;
      Guid startDeviceGuid = currentDeviceInstanceGuid;
      if(ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Equals) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Plus) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadPlus)) {
         deviceIndex++;
      }
      if(ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadMinus) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Minus)) {
         deviceIndex--;
      }

      if(updateDeviceList) {
         UpdateDeviceList();
         updateDeviceList = false;
      }

      inputSource.UpdateDevices(ReInput.currentUpdateLoop);

      int joystickCount = devices != null ? devices.Count : 0;
      if(joystickCount == 0) return;

      // Wraps around: with 3 devices, minus at 0 gives -1, then 2; plus at 2 gives 3, then 0.
      if(deviceIndex < 0) deviceIndex = joystickCount - 1;
      else if(deviceIndex >= joystickCount) deviceIndex = 0;
      currentDeviceInstanceGuid = devices[deviceIndex].instanceGuid;
      bool refreshCachedDevice = false;

      if(startIndex != deviceIndex || startDeviceGuid != currentDeviceInstanceGuid) refreshCachedDevice = true;

      // define the joystick
      if(currentDevice == null || refreshCachedDevice) {

         // refresh the device
         if(currentDevice != null) {
            // Only one device polls at a time, so the old one stops before the new one starts.
            currentDevice.StopPolling();
         }

         currentDevice = devices[deviceIndex];
         if(currentDevice == null) return;
         currentDevice.StartPolling();
      }

      if(joystickCount > 0) s += joystickCount + " connected devices:\n";
      for(int i = 0; i < joystickCount; i++) {
         s += devices[i].name + "\n";
      }
      s += "\n";
      s += "Current Device " + deviceIndex + ": \"" + currentDevice.name + "\"\n";
      s += "(Press + or - to change monitored device id.)\n\n";
      Print("System Name", "\"" + currentDevice.name + "\"");
      Print("Is Bluetooth Device", currentDevice.isBluetoothDevice);
      Print("Product Name", "\"" + currentDevice.productName + "\"");
      Print("Manufacturer", "\"" + currentDevice.manufacturerName + "\"");
      Print("Identifier", currentDevice.identifier);
      s += "\n";

      Print("Axis Count", currentDevice.AxisCount);
      Print("Button Count", currentDevice.ButtonCount);
      Print("Hat Count", currentDevice.HatCount);
      s += "\n";

      // Logs once, on the frame the watched device changes.
      if(refreshCachedDevice) {
         Logger.Log(
            "Device Name: \"" + devices[deviceIndex].productName + "\"\n" +
            "Identifier: " + currentDevice.identifier.ToString() + "\n"
         );

      }

      // Display axes
      for(int i = 0; i < currentDevice.AxisCount; i++) {
         Print("Axis " + i, currentDevice.GetAxisState(i).ToString() + " (" + currentDevice.GetAxisRawValue(i).ToString() + ")");
      }

      // Display hats
      for(int i = 0; i < currentDevice.HatCount; i++) {
         Print("Hat " + i, currentDevice.GetHatValue(i));
      }

      // display buttons
      string pressedButtons = "";
      // Builds a comma-separated list of pressed indices, such as "0, 3".
      for(int i = 0; i < currentDevice.ButtonCount; i++) {
         if(!currentDevice.IsButtonDown(i)) continue;
         if(pressedButtons != "") pressedButtons += ", ";
         pressedButtons += i;
      }
      Print("Buttons ", pressedButtons);
      text.text = s;
   }

   public void OnDestroy() {
      if(currentDevice != null) currentDevice.StopPolling();
      if(!started) return;
      ReInput.primaryInputManager.SystemDeviceConnectedEvent -= OnSystemDeviceConnected;
      ReInput.primaryInputManager.SystemDeviceDisconnectedEvent -= OnSystemDeviceDisconnected;
   }

   #endregion

   private void UpdateDeviceList() {
      this.devices = inputSource.GetJoysticks<IGamepadSource>();
   }

   private void OnSystemDeviceConnected() {
      OnSystemDeviceChanged();
   }

   private void OnSystemDeviceDisconnected() {
      OnSystemDeviceChanged();
   }

   private void OnSystemDeviceChanged() {
      // Clearing devices and currentDevice makes the next Update refetch the list and start again
      // at index 0.
      ResetState();
      updateDeviceList = true;
   }

   private void ResetState() {
      if(currentDevice != null) currentDevice.StopPolling();
      deviceIndex = 0;
      currentDevice = null;
      currentDeviceInstanceGuid = Guid.Empty;
      this.devices = null;
      sskAudit = false;
      updateDeviceList = false;
   }

   private void Print(string label, object value) {
      // Appends one "label = value" line; value must not be null because ToString is called on it.
      s = s + label + " = " + value.ToString() + "\n";
   }
}
