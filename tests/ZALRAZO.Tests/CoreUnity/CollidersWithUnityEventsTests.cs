using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ZALRAZO.Core.Unity;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	/// <summary>
	/// Tests in this collection share PlayerLoop's static state, so xUnit runs them one after
	/// another rather than in parallel.
	/// </summary>
	[Collection("PlayerLoop")]
	public class CollidersWithUnityEventsTests
	{
		// The physics engine's callbacks, as it would send them.
		static void Send(object target, string message, object arg) =>
			target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new[] { arg });

		[Fact]
		public void ContactsAreRebroadcastExceptFromIgnoredColliders()
		{
			PlayerLoop.Reset();
			var go = new GameObject("Trigger");
			go.AddComponent<BoxCollider>();
			var relay = go.AddComponent<CollidersWithUnityEvents>();
			Collider ignored = new GameObject("Floor").AddComponent<BoxCollider>();
			Collider other = new GameObject("Ball").AddComponent<BoxCollider>();
			((List<Collider>)typeof(CollidersWithUnityEvents).GetField("_collidersToIgnore", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(relay)).Add(ignored);
			var entered = new List<Collider>();
			var hits = new List<Collider>();
			relay.onTriggerEnter.AddListener(c => entered.Add(c));
			relay.onCollisionEnter.AddListener(c => hits.Add(c.collider));

			// Each callback is sent once from the ignored collider and once from another one, so
			// only the second of each pair may be rebroadcast.
			Send(relay, "OnTriggerEnter", ignored);
			Send(relay, "OnTriggerEnter", other);
			Send(relay, "OnCollisionEnter", new Collision { collider = ignored });
			Send(relay, "OnCollisionEnter", new Collision { collider = other });

			Assert.Equal(new[] { other }, entered);
			Assert.Equal(new[] { other }, hits);
			// Filtering contacts leaves the relay's own collider on the trigger object.
			Assert.NotNull(go.GetComponent<Collider>());
			PlayerLoop.Reset();
		}
	}
}
