/*
 * Base for hardware-specific controller models. It holds inspector-assigned anchors for the ray
 * offset and for the action, teleport, release and inventory mappings. Init stores the input
 * source, and DoUpdate then animates the model through the subclass's AnimateController only while
 * the inherited active flag is set. Init must run before DoUpdate, because animation reads the
 * stored input.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [ZALRAZOCustomEditor]
    public abstract class ControllerModelBase : CoreMonoBehaviour, IControllerModel
	{
		#region Init
        
		[SerializeField] 
		[Required]
		private string _controllerTypeKey;
        
		[SerializeField] 
		[Optional]
		private Transform _rayOffsetAnchor;
        
		[SerializeField] 
		[Required]
		private Transform _actionMapping;
        
		[SerializeField] 
		[Required]
		private Transform _teleportMapping;
        
		[SerializeField] 
		[Required]
		private Transform _releaseMapping;
        
		[SerializeField] 
		[Required]
		private Transform _inventoryMapping;
        
		/// <summary>
		/// Null until Init is called. Subclasses read button and axis state from it on every
		/// animation step.
		/// </summary>
		protected IControllerInput _input;
		#endregion

		#region Properties
        
		public abstract UserBase.ControllerType controllerType
		{
			get;
		}

		public string controllerTypeKey
		{
			get { return _controllerTypeKey; }
		}

		public Transform rayOffsetAnchor
		{
			get { return _rayOffsetAnchor; }
		}

		public Transform actionMapping
		{
			get { return _actionMapping; }
		}

		public Transform teleportMapping
		{
			get { return _teleportMapping; }
		}

		public Transform releaseMapping
		{
			get { return _releaseMapping; }
		}

		public Transform inventoryMapping
		{
			get { return _inventoryMapping; }
		}
        
		#endregion
		
		#region Methods

		/// <summary>
		/// The active check keeps inactive models from being moved each frame.
		/// </summary>
		public virtual void DoUpdate()
		{
			if (active)
				AnimateController();
		}
        
		public virtual void Init(IControllerInput controllerInput)
		{
			_input = controllerInput;
		}

		protected abstract void AnimateController();
		public abstract Transform GetButton(ButtonID buttonID);

		#endregion
    }
}
