/*
 * Warns the user, on platforms other than Android, when the computer is running on battery power.
 * After AsyncInit sets asyncInitDone, FixedUpdate polls SystemInfo.batteryStatus at most once
 * every 10 seconds. Showing the warning, or getting an Unknown status, sets active to false, which
 * stops further polling.
 */
using System.Collections;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity.UI;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class BatteryStatus : SimpleAsyncInitable
    {
        /// <summary>
        /// Time.time after which the next poll may run; it starts at 0.
        /// </summary>
        private float _nextTime;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_BEHAVIOURS;

        public override IEnumerator AsyncInit()
        {
            // Met une attente ici
            yield return null;

            asyncInitDone = true;
        }

        private void FixedUpdate()
        {
            if (asyncInitDone && active && Application.platform != RuntimePlatform.Android && Time.time > _nextTime)
            {
                UnityEngine.BatteryStatus batteryStatus = SystemInfo.batteryStatus;
                if (batteryStatus != UnityEngine.BatteryStatus.Unknown)
                {
                    if (batteryStatus == UnityEngine.BatteryStatus.Discharging)
                    {
                        // If another message box is visible, active stays true, so the check is
                        // retried 10 seconds later.
                        if (!MessageBox.instance.visible)
                        {
                            MessageBox.instance.ShowMessageBox(
                                "L'alimentation de votre ordinateur semble débranchée. Pour avoir des performances optimales, veuillez brancher votre ordinateur.",
                                "Information sur les performances", null, MessageBoxButtons.ok, null);
                            active = false;
                        }
                    }

                    _nextTime = Time.time + 10;
                }
                else
                {
                    // Ne pas vérifier.
                    active = false;
                }
            }
        }
    }
}
