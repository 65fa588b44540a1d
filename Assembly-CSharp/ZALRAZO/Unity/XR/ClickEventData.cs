using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
  /// <summary>
  /// Extension methods for dictionaries of <see cref="ClickEventData"/> keyed by input device.
  /// </summary>
  public static class ClickEventDataExtensions
  {
    /// <summary>
    /// Updates the time for the last time the specified device was clicked, as well as the device side.
    /// </summary>
    public static void SetClickEventTime(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice, float time)
    {
      // The device's input object is the key, so two devices sharing one input share one entry.
      if (!dic.ContainsKey(userDevice.input))
      {
        dic.Add(userDevice.input, new ClickEventData(time, userDevice.side));
      }
      else
      {
        // ClickEventData is a class, so the stored entry is updated in place without reassigning
        // it.
        dic[userDevice.input].time = time;
        dic[userDevice.input].side = userDevice.side;
      }
    }
    
    /// <summary>
    /// Updates the last side in use for the specified device.
    /// </summary>
    public static void SetGrabEventSide(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
    {
      if (!dic.ContainsKey(userDevice.input))
      {
        // A time of -1 marks a device that has been grabbed but never clicked.
        dic.Add(userDevice.input, new ClickEventData(-1, userDevice.side));
      }
      else
      {
        dic[userDevice.input].side = userDevice.side;
      }
    }
    
    /// <summary>
    /// Returns the time for the last click for the specified user device.
    /// </summary>
    public static float GetClickEventTime(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
    {
      var clickEvent = new ClickEventData(-1, userDevice.side);
      // When the key is absent, TryGetValue overwrites the default above with null; only the
      // return value is used.
      if (dic.TryGetValue(userDevice.input, out clickEvent))
      {
        return clickEvent.time;
      }
      else
      {
        // -1 means no click has been recorded for this input.
        return -1;
      }
    }
    
    /// <summary>
    /// Get the side used to click the specified device.
    /// </summary>
    public static bool GetClickEventSide(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice, out Side side)
    {
      bool hasClickedDevice = false;
      var clickEvent = new ClickEventData(-1, userDevice.side);
      if (dic.TryGetValue(userDevice.input, out clickEvent))
      {
        side = clickEvent.side;
        hasClickedDevice = true;
      } 
      else
      {
        // Falls back to the device's current side, and the return value reports that no click was
        // found.
        side = userDevice.side;
      }
      return hasClickedDevice;
    }
    
    /// <summary>
    /// Returns the latest click event for the specified device.
    /// </summary>
    public static ClickEventData GetClickEvent(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
    {
      var clickEvent = new ClickEventData(-1, userDevice.side);
      // Returns null, not the -1 default, when the input has no entry, because TryGetValue resets
      // the out value.
      dic.TryGetValue(userDevice.input, out clickEvent);
      return clickEvent;
    }
  }
  
  /// <summary>
  /// Data for the last click event for a specific input device.
  /// </summary>
  public class ClickEventData
  {
    public Side side;
    public float time = -1;
    
    public ClickEventData(float time, Side side)
    {
      this.time = time;
      this.side = side;
    }
  }
}
