/*
 * Throws or drops the GameObject this device sits on. A primary press starts a charge, and holding
 * it past chargingMinTime ramps the force. On release the object is let go and either keeps its
 * tracked velocity after a short press or is pushed along the UI ray with the charged force.
 * Releasing the secondary button drops it with the tracked velocity. Velocity is sampled every
 * updateVelocityTime seconds.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.Highlight;

using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.XR.Generic;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;


namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// A device that handle the target grab through object handler for reoriented and throw it.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Devices/Handler (DeviceHandler)")]
	public class DeviceHandler : DeviceBase<ITargetHandler>
	{
		public override void ReplayUpdate()
		{
			if (asyncInitDone)
			{
				base.ReplayUpdate();

				// Resetting the charge while not ready stops a stale start time from triggering a
				// throw later.
				if (!targeterReady && chargingTime > 0)
					chargingTime = 0;

				if (input != null)
				{
					if (input.IsButtonDown(ButtonID.Primary))
					{
						currentForce = minForce;
						chargingTime = Time.timeSinceLevelLoad;
					}
					if (chargingTime > 0)
					{
						// With the defaults, force starts at 500 and after the 0.5 s wait grows by
						// 500 per second, so it reaches the 5000 cap after about 9 more seconds.
						if (input.IsButtonPressed(ButtonID.Primary) && (Time.timeSinceLevelLoad - chargingTime >= chargingMinTime))
						{
							if (currentForce < maxForce)
								currentForce += forceChargePerSec * Time.deltaTime;
							else
								currentForce = maxForce;
						}
						if (input.IsButtonUp(ButtonID.Primary))
						{
							Vector3 direction = GetRay(side, RaycastPass.UserInterface).direction;

							activeUser.Release(gameObject);

							var rigid = gameObject.GetComponent<Rigidbody>();
							if (rigid)
							{
                                // A press shorter than chargingMinTime counts as a plain drop that
                                // keeps the hand's motion rather than the charge.
                                if (Time.timeSinceLevelLoad - chargingTime < chargingMinTime)
                                    rigid.velocity = currentVelocity;
                                else
									rigid.AddForce(direction * currentForce);
							}
							chargingTime = 0;
						}
					}

					if (input.IsButtonUp(ButtonID.Secondary))
					{
						activeUser.Release(gameObject);

						var rigid = gameObject.GetComponent<Rigidbody>();
						if (rigid)
						{
							rigid.velocity = currentVelocity;
						}

						chargingTime = 0;
					}

				}
				if (!activeUser.IsDestroyed() && reorient)
					transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(Vector3.up), Time.deltaTime);

				UpdateVelocity();
			}
		}

		/// <summary>
		/// Example: with updateVelocityTime 0.02, if 0.025 s have passed and the object moved 0.05
		/// m, currentVelocity becomes 2 m/s and the next sample starts from here.
		/// </summary>
		void UpdateVelocity()
		{
			float t = Time.timeSinceLevelLoad - velocityTime;
			if (t > updateVelocityTime)
			{
				currentVelocity = (transform.position - lastPosition) / t;
				lastPosition = transform.position;
				velocityTime = Time.timeSinceLevelLoad;
			}
		}

		[Header("Handler Settings")]
        public bool reorient = true;
        public float minForce = 500f, maxForce = 5000f, forceChargePerSec = 500, updateVelocityTime = 0.02f,
						chargingMinTime = 0.5f;

		float velocityTime;
		Vector3 lastPosition;
		Vector3 currentVelocity;

		float currentForce;
		float chargingTime = 0;
	}
}
