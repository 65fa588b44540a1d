using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Click and grab data kept per controller input; one entry per input, later calls overwrite
    /// its time and side.
    /// </summary>
    public static class ClickEventDataExtensions
    {
        /// <summary>
        /// Logic to set a event of controller by use a struct Side/Time responsable to store the value in the dictionary
        /// in corresponding fields.
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="userDevice"></param>
        /// <param name="time"></param>
        /// <returns>Return void.</returns>
        /// <CreateDate>12/03/2021 16:00:00</CreateDate>
        /// <LastModificationDate>04/04/2021 16:00:00</LastModificationDate>
        public static void SetClickEventTime(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice, float time)
        {
            // Key is the device's input, so two devices sharing one input share one entry.
            if (!dic.ContainsKey(userDevice.input))
            {
                dic.Add(userDevice.input, new ClickEventData(time, userDevice.side));
            }
            else
            {
                // ClickEventData is a class, so the stored entry is changed in place with no
                // reassignment.
                dic[userDevice.input].time = time;
                dic[userDevice.input].side = userDevice.side;
            }
        }

        public static void SetGrabEventSide(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
        {
            if (!dic.ContainsKey(userDevice.input))
            {
                // A grab records only the side; -1 marks that no click time is set yet.
                dic.Add(userDevice.input, new ClickEventData(-1, userDevice.side));
            }
            else
            {
                // An existing click time is kept; only the side changes.
                dic[userDevice.input].side = userDevice.side;
            }
        }

		/// <summary>
		/// Logic to get a event of controller by use a struct Side/Time in the dictionary by specifying the corresponding key.
		/// If the key does not exist, a negatif number is returned.
		/// </summary>
		/// <param name="dic"></param>
		/// <param name="userDevice"></param>
		/// <returns>Return a float number as time / event. Take negatif number if a problem appears on the struct.</returns>
		/// <CreateDate>12/03/2021 16:00:00</CreateDate>
		/// <LastModificationDate>04/04/2021 16:00:00</LastModificationDate>
		public static float GetClickEventTime(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
        {
            ClickEventData clickEventData = new ClickEventData(-1, userDevice.side);
            // On a miss TryGetValue resets the value to null, so the default made above is never
            // returned.
            if (dic.TryGetValue(userDevice.input, out clickEventData))
            {
                return clickEventData.time;
            }
            // -1 means no event was recorded for this input.
            return -1;
        }

        public static bool GetClickEventSide(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice, out Side side)
        {
            bool result = false;
            ClickEventData clickEventData = new ClickEventData(-1, userDevice.side);
            // The side falls back to the device's own side when the input has no entry.
            if (dic.TryGetValue(userDevice.input, out clickEventData))
            {
                side = clickEventData.side;
                result = true;
            }
            else
            {
                side = userDevice.side;
            }
            return result;
        }

		/// <summary>
		/// Logic to get a event of controller by use a struct Side/Time in the dictionary by specifying the corresponding key.
		/// </summary>
		/// <param name="dic"></param>
		/// <param name="userDevice"></param>
		/// <returns>Return a struct with a side and a time.</returns>
		/// <CreateDate>12/03/2021 16:00:00</CreateDate>
		/// <LastModificationDate>04/04/2021 16:00:00</LastModificationDate>
		public static ClickEventData GetClickEvent(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
        {
            ClickEventData clickEventData = new ClickEventData(-1, userDevice.side);
            // On a miss this returns null, not the -1 default built above, so callers must check
            // for null.
            dic.TryGetValue(userDevice.input, out clickEventData);
            return clickEventData;
        }
    }

    public class ClickEventData
    {
        /// <summary>
        /// -1 stands for no click time recorded.
        /// </summary>
        public float time = -1;
        public Side side;

        public ClickEventData(float time, Side side)
        {
            this.time = time;
            this.side = side;
        }
    }
}
