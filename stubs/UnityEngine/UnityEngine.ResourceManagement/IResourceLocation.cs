// Stand-in for Unity's ResourceManagement locations: one entry of the Addressables data folder.
using System;

namespace UnityEngine.ResourceManagement.ResourceLocations {
	public interface IResourceLocation {
		string PrimaryKey { get; }
		string InternalId { get; }
		Type ResourceType { get; }
	}
}
