/*
 * Points a UI arrow on the user's head toward the next navigation point. Each Process call turns
 * the arrow along the line of sight and takes the mark's second path corner, or the mark itself
 * when there is no path. It then picks one of eight sprites for that direction relative to the
 * head's yaw. Init must supply the head and the mark before Process runs.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
	public class NavigationMarkUIArrow : MonoBehaviour, IGameObject
	{
		[SerializeField]
		[Required]
		private Sprite[] _directions;
		[SerializeField]
		[Required]
		private Sprite[] _directionsZALRAZOStyle;
		[SerializeField]
		[Required]
		private Image _arrowImage;

		[SerializeField]
		private Style _style = Style.ZALRAZO;
		private Transform _head;
		private NavigationMark _navigationMark;

		Transform IGameObject.transform => transform;

		GameObject IGameObject.gameObject => gameObject;

		bool IGameObject.enabled { get => enabled; set => enabled = value; }

		/// <summary>
		/// Order matches the sprite arrays: the index is the 45-degree sector counterclockwise from
		/// right, with up meaning straight ahead.
		/// </summary>
		public enum Direction
		{
			right,
			up_right,
			up,
			up_left,
			left,
			down_left,
			down,
			down_right
		}

		public enum Style
		{
			neutral,
			ZALRAZO
		}

		public void Init(Transform headToTrackTransform, NavigationMark navigationMark)
		{
			this._head = headToTrackTransform;
			this._navigationMark = navigationMark;
		}

		public void ChangeStyle(Style newStyle)
		{
			this._style = newStyle;
		}

		public void Process()
		{
			// Forward points from the head through the arrow.
			this.transform.rotation = Quaternion.LookRotation(this.transform.position - this._head.position);
			//Calculate forward direction
			Vector3 destination;
			if(this._navigationMark.corners == null || this._navigationMark.corners.Length < 2)
			{
				destination = this._navigationMark.transform.position;
			}
			else
			{
				destination = this._navigationMark.corners[1];
			}
			destination = new Vector3(destination.x, this._head.position.y, destination.z);
			// Works in a frame that follows only the head's yaw, so head pitch and roll do not change
			// which sprite is picked.
			Vector3 relativeDirectionToFollow = Quaternion.Inverse(Quaternion.Euler(0f, this._head.eulerAngles.y, 0f)) * (destination - this._head.position);
			Vector2 dirXZ = new Vector2(relativeDirectionToFollow.x, relativeDirectionToFollow.z).normalized;
			// Adding 22.5 centers each sector on its direction. Straight ahead gives 90, so 112.5
			// and index 2 (up); behind-right gives -45, so -22.5, wrapped to 337.5 and index 7
			// (down_right). The wrapped angle stays below 360, so the index is 0 to 7.
			float angle = (float)(System.Math.Atan2(dirXZ.y, dirXZ.x) * Mathf.Rad2Deg + 45f / 2f);
			
			if(angle < 0)
			{
				angle += 360f;
			}
			if(angle > 360)
			{
				angle -= 360;
			}

			int index = (int)(angle / 45);

			if(index >= 0)
			{
				if(this._style == Style.ZALRAZO)
				{
					if(index < this._directionsZALRAZOStyle.Length)
					{
						this._arrowImage.sprite = this._directionsZALRAZOStyle[index];
					}
				}
				else
				{
					// Only the neutral sprites are tinted with the mark color; the ZALRAZO sprites
					// keep their own colors.
					this._arrowImage.color = this._navigationMark.color;
					if(index < this._directions.Length)
					{
						this._arrowImage.sprite = this._directions[index];
					}
				}
			}
		}
	}
}
