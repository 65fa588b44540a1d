using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class UserRigTests : IDisposable
	{
		public UserRigTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.1f; }
		public void Dispose() { PlayerLoop.Reset(); }

		// The rig as XRPlayer brings it up: AwakeInit, then the StartInit coroutine.
		internal static ClassicUser CreateClassicUser()
		{
			NotifyManager.GetOrCreateInstance(true);
			ClassicUser user = PlayerLoop.CreateSceneObject(typeof(ClassicUser), typeof(ClassicInputs), typeof(ClassicNavigation)).GetComponent<ClassicUser>();
			user.AwakeInit();
			user.StartCoroutine(user.StartInit());
			for (int i = 0; i < 50 && !user.initDone; i++) PlayerLoop.RunFrame();
			Assert.True(user.initDone);
			return user;
		}

		[Fact]
		public void TeleportMovesTheClassicUser()
		{
			ClassicUser user = CreateClassicUser();

			Assert.True(user.TeleportTo(new Vector3(3, 0, 4), 0.2f, null, Teleport.Type.YAxis, null, true));
			PlayerLoop.RunFrames(10);

			Assert.Equal(3f, user.head.transform.position.x, 3);
			Assert.Equal(4f, user.head.transform.position.z, 3);
		}

		[Fact]
		public void AvatarVRIKBindsToTheActiveUser()
		{
			ClassicUser user = CreateClassicUser();
			NotifyManager.SendMessage(user, "user_change", true);
			AvatarVRIK avatar = PlayerLoop.CreateSceneObject(typeof(AvatarVRIK)).GetComponent<AvatarVRIK>();

			avatar.StartCoroutine(avatar.AsyncInit());
			PlayerLoop.RunFrames(2);

			Assert.Same(user, avatar.human);
			Assert.NotNull(GameObject.Find("VRIK@" + avatar.name));
		}

		[Fact]
		public void ClothPartsOfAnyTypeAreAllThePartsOfThatGender()
		{
			AvatarClothPart Part(Gender gender, AvatarClothPart.Type type)
			{
				AvatarClothPart part = new GameObject(type.ToString(), typeof(MeshRenderer)).AddComponent<AvatarClothPart>();
				XRPlayerTests.Set(part, "_gender", gender);
				XRPlayerTests.Set(part, "_type", type);
				AvatarClothPartManager.instance.RegisterClothPart(part);
				return part;
			}
			AvatarClothPart hat = Part(Gender.female, AvatarClothPart.Type.Hat), shoes = Part(Gender.female, AvatarClothPart.Type.Shoes);
			Part(Gender.male, AvatarClothPart.Type.Hat);

			Assert.Equal(new[] { hat, shoes }, AvatarClothPartManager.instance.GetAvatarClothPartsOfType(Gender.female, AvatarClothPart.Type.Any));
			Assert.Equal(new[] { hat }, AvatarClothPartManager.instance.GetAvatarClothPartsOfType(Gender.female, AvatarClothPart.Type.Hat));
		}

		[Fact]
		public void BoundaryWallFlashesWhenTheActiveUserAloneIsInsideItsArea()
		{
			ClassicUser user = CreateClassicUser();
			NotifyManager.SendMessage(user, "user_change", true);
			MeshRenderer boundary = new GameObject("Boundary").AddComponent<MeshRenderer>();
			boundary.sharedMaterial = new Material();
			BoundaryWall wall = new GameObject("Wall").AddComponent<BoundaryWall>();
			CubicArea area = new CubicArea { center = user.footPosition, size = new Vector3(4, 4, 4) };
			area.UpdatePoints(null);
			typeof(BoundaryWall).GetField("_boundary", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wall, boundary.transform);
			typeof(BoundaryWall).GetField("_detectionArea", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wall, area);
			wall.StartCoroutine(wall.AsyncInit());
			PlayerLoop.RunFrames(2);
			wall.active = true;

			PlayerLoop.RunFrames(3);

			Assert.True(boundary.material.color.a > 0f);
		}
	}
}
