/*
 * Makes an item the user can hold. Each frame while it has a live user, it faces the user's head
 * or applies a custom rotation, and it can also pin its local position. The Action button grabs
 * it: any Rigidbody is saved and removed, then rebuilt when a release message naming the same
 * device arrives. The Grab button asks the active user to let it go.
 */
using DG.Tweening;
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Target/Passive Item [ITargetDefault]")]
	public class PassiveItem : TargetBase, ITargetDefault, IUserItem
	{
		public bool lookAtUser = true;
		
		public bool    applyCustomRotation;
		public bool    applyCustomPosition;
		public Vector3 customRotation;
		public Vector3 customPosition;
		
		/// <summary>
		/// Non-null only between a grab of an item with a Rigidbody and its release.
		/// </summary>
		private RigidbodyAttributes rigidbodySettings;



		private void Update()
		{
			// lookAtUser takes priority, and the custom rotation applies only when it is off.
			if (!activeUser.IsDestroyed())
			{
				if (lookAtUser == true)
				{
					transform.LookAt(activeUser.head.transform.position);
				}
				else if (applyCustomRotation == true)
				{
					transform.localEulerAngles = customRotation;
				}

				if (applyCustomPosition == true)
				{
					transform.localPosition = customPosition;
				}
			}
		}
		
		private void Grab(Side side, IUser user)
		{
			var rb = GetComponent<Rigidbody>();
			if (rb)
			{
				// Attributes are saved before destruction so Release can rebuild an equal
				// Rigidbody. Items without one have nothing to restore.
				rigidbodySettings = new RigidbodyAttributes(rb);
				Destroy(rb);
			}

			var device = user.Grab(side, gameObject);
			Message.OnMessageDelegate messageDelegate = null;
			// Reacts only to a "release" whose first parameter is the very device object returned
			// by user.Grab, compared by reference. It then unsubscribes itself, so each grab
			// handles one release.
			messageDelegate = (sender, message, parameters) =>
			{
				if (message == "release" && parameters.Length > 0 && parameters[0] == (object)device)
				{
					NotifyManager.instance.OnMessage -= messageDelegate;
					Release();
				}
			};
			NotifyManager.instance.OnMessage += messageDelegate;
			
			if (applyCustomPosition == true)
			{
				// Stops any tweens on the transform once a grab happens with a pinned position.
				transform.DOKill();
			}
		}
		
		private void Release()
		{
			if (rigidbodySettings != null)
			{
				Rigidbody rb = gameObject.AddComponent<Rigidbody>();
				rigidbodySettings.CopyTo(rb);
				rigidbodySettings = null;
			}
		}
		
		private IUser _activeUser;
		public IUser activeUser { get => _activeUser; set => _activeUser = value; }



		public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			return Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
		}
		
		protected override bool DoInteract(IUserDevice userDevice)
		{
			if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
			{
				// Both buttons are checked in the same call. True is returned for any validated
				// device, even when neither button is down.
				if (userDevice.input.IsButtonDown(ButtonID.Action))
				{
					transform.gameObject.transform.DOKill();
					Grab(userDevice.side, userDevice.activeUser);
				}
				
				if (userDevice.input.IsButtonDown(ButtonID.Grab))
				{
					NotifyManager.instance.activeUser.Release(gameObject);
				}
				return true;
			}
			return false;
		}
	}
}
