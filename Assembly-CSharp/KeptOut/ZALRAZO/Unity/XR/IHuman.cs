/*
 * Exposes a body's dimensions, its foot position and the GameObjects for both hands, the head and
 * the body, all through get-only members.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public interface IHuman : ZALRAZO.Unity.IGameObject
	{
		float height { get; }

		float realHeight { get; }

		float radius { get; }

		float stepHeight { get; }

		Vector3 footPosition { get; }

		GameObject leftHand { get; }

		GameObject rightHand { get; }

		GameObject head { get; }

		GameObject body { get; }
	}
}
