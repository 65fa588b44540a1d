/*
 * Describes a navigation mode: its type, horizontal and vertical values, translate and rotate
 * speeds, a lock flag and two teleporters. Init returns an IEnumerator that Unity can run as a
 * coroutine, and DoUpdate and a JSON settings pair complete it.
 */
using System.Collections;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	public interface IUserNavigation : ZALRAZO.Unity.IGameObject
	{
		Navigation.Type navigationType { get; set; }


		float horizontal { get; }

		float vertical { get; }


		bool locked { get; set; }


		float translateSpeed { get; }

		float rotateSpeed { get; }


		ITeleporter leftTeleporter { get; }

		ITeleporter rightTeleporter { get; }


		IEnumerator Init();


		void DoUpdate();


		void WriteSettings(JSONNode settingsNode, JSONNode currentAppNode);

		void ReadSettings(JSONNode settingsNode, JSONNode currentAppNode);
	}
}
