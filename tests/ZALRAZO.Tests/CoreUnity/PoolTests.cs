using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZALRAZO.Core.Unity;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	/// <summary>
	/// Pools are found through scene objects, so this test runs in the PlayerLoop collection and
	/// resets it before and after.
	/// </summary>
	[Collection("PlayerLoop")]
	public class PoolTests
	{
		static Sprite Named(string name) { var s = new Sprite(); s.name = name; return s; }

		[Fact]
		public void PoolsFindByExactNameFirstThenBySubstring()
		{
			PlayerLoop.Reset();
			var first = new GameObject("Icons").AddComponent<SpritePool>();
			var second = new GameObject("More icons").AddComponent<SpritePool>();
			Sprite doorFrame = Named("DoorFrame"), door = Named("Door"), window = Named("Window");
			first.items.Add(doorFrame);
			second.items.Add(door);
			second.items.Add(window);

			// An exact name in a later pool wins over a substring match in an earlier one.
			Assert.Same(door, Pool<Sprite>.Get("Door", typeof(SpritePool)));
			Assert.Same(window, Pool<Sprite>.Get("Wind", typeof(SpritePool)));
			// A null pool type searches every pool. "Frame" matches doorFrame by substring.
			Assert.Same(doorFrame, Pool<Sprite>.Get("Frame", null));
			// A filter on another pool type finds none of these sprites.
			Assert.Null(Pool<Sprite>.Get("Door", typeof(MaterialPool)));
			Assert.Null(Pool<Sprite>.Get("Roof", typeof(SpritePool)));
			// Items come out pool by pool in the order the pools were created, and in insertion
			// order within each pool.
			Assert.Equal(new[] { doorFrame, door, window }, Pool<Sprite>.GetObjectsOfType<Sprite>(typeof(SpritePool)));

			// Once its pool is destroyed, an item is no longer found.
			Object.DestroyImmediate(second.gameObject);
			Assert.Null(Pool<Sprite>.Get("Window", typeof(SpritePool)));
			PlayerLoop.Reset();
		}

		/// <summary>
		/// Each value is stored as a string with a TypeCode. The fields are private and set here by
		/// reflection.
		/// </summary>
		static GenericScriptableData.KeyedData Setting(string key, string value, System.TypeCode code)
		{
			var data = new GenericScriptableData.KeyedData();
			foreach (var (name, v) in new (string, object)[] { ("_key", key), ("_value", value), ("_typeCode", code) })
				typeof(GenericScriptableData.KeyedData).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, v);
			return data;
		}

		[Fact]
		public void GenericScriptableDataConvertsEachValueByItsTypeCode()
		{
			var settings = (GenericScriptableData)ScriptableObject.CreateInstance(typeof(GenericScriptableData));
			typeof(GenericScriptableData).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, new[]
			{
				Setting("Timeout", "2.5", System.TypeCode.Double), Setting("Retries", "3", System.TypeCode.Int32),
				Setting("Server", "http://127.0.0.1:8069", System.TypeCode.String), Setting("Enabled", "True", System.TypeCode.Boolean),
			});

			// Key lookups ignore case. The value stored as Double is read back as a float.
			Assert.True(settings.TryGetValue("timeout", out float timeout));
			Assert.Equal(2.5f, timeout);
			Assert.True(settings.TryGetValue("RETRIES", out int retries));
			Assert.Equal(3, retries);
			Assert.True(settings.TryGetValue("Server", out string server));
			Assert.Equal("http://127.0.0.1:8069", server);
			Assert.True(settings.TryGetValue("Enabled", out bool enabled));
			Assert.True(enabled);
			// A missing key returns false and leaves the out value at its default, null for a
			// string.
			Assert.False(settings.TryGetValue("Proxy", out string proxy));
			Assert.Null(proxy);
			// data[1] is the Int32 "Retries". Asking for a type it cannot convert to throws
			// InvalidCastException.
			Assert.Throws<System.InvalidCastException>(() => settings.data[1].GetValue<System.DateTime>());
		}

		static AddressablesCollection.KeyedData Entry(string key, string address)
		{
			var data = new AddressablesCollection.KeyedData();
			typeof(AddressablesCollection.KeyedData).GetField("_key", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, key);
			// A null address leaves the reference itself null rather than empty.
			typeof(AddressablesCollection.KeyedData).GetField("_addressable", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data, address == null ? null : new AssetReference(address));
			return data;
		}

		[Fact]
		public void AddressablesCollectionLooksUpKeysIgnoringCaseAndSkipsUnsetReferences()
		{
			var collection = (AddressablesCollection)ScriptableObject.CreateInstance(typeof(AddressablesCollection));
			// "Logo" and "logo" differ only in case, so the lookup must choose one of them.
			typeof(AddressablesCollection).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collection,
				new[] { Entry("Logo", null), Entry("logo", "second-logo"), Entry("Missing", "0f8e41f0-9a8f-4a39-9f5e-3c1f1c2b7d11") });

			// A reference that does not load leaves its value unset.
			collection.LoadAsync().GetAwaiter().GetResult();

			// The first key wins even though it has no asset: found, with a null value.
			Assert.True(collection.TryGetValue("LOGO", out Sprite logo));
			Assert.Null(logo);
			// "Missing" has a reference that fails to load. It is still found, with a null value.
			Assert.True(collection.TryGetValue("missing", out Sprite missing));
			Assert.Null(missing);
			Assert.False(collection.TryGetValue("Banner", out Sprite banner));
			Assert.Null(banner);
		}
	}
}
