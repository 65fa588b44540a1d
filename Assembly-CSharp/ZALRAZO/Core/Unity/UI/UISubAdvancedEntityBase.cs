using ZALRAZO.Core.Unity.UI.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Core.Unity.UI
{
	/// <summary>
	/// One graphic of an advanced control; the owning control calls Init and forwards its pointer events.
	/// </summary>
	public abstract class UISubAdvancedEntityBase<T> : CoreMonoBehaviour, IUISubAdvancedEntityBase where T : MaskableGraphic
	{
		[SerializeField]
		protected ColorBlock	_colorBlock		= ColorBlock.defaultColorBlock;

		protected T				_graphic;

		/// <summary>
		/// Starts as exited so the first enter counts as a fresh entry.
		/// </summary>
		protected bool			_hasExited		= true;

		public ColorBlock		colorBlock		{ get => _colorBlock; set => _colorBlock = value; }

		public T				graphic			=> _graphic != null ? _graphic : _graphic = GetComponent<T>();

		public RectTransform	rectTransform	=> transform as RectTransform;

		public virtual void Init()
		{
			_graphic = GetComponent<T>();
		}

		public abstract void SetGraphicActive(bool state);

		public virtual void OnPointerEnter(PointerEventData ped)
		{
			_hasExited = false;
		}

		public virtual void OnPointerExit(PointerEventData ped)
		{
			_hasExited = true;
		}

		public virtual void OnMove(AxisEventData aed) { }

		public abstract void OnPointerUp(PointerEventData ped);

		public abstract void OnPointerDown(PointerEventData ped);

		public virtual void OnPointerClick(PointerEventData ped) { }
	}
}
