// Stand-in for the vendor's licence server (SoftwareLicenseApi, /api/license/v1/...): every request is refused, no licence is ever granted.
using System;

namespace OdooServer
{
	public static class LicenseStandIn
	{
		public const string PATH = "/api/license/v1/";

		public static bool Handles(string path) => path.StartsWith(PATH, StringComparison.OrdinalIgnoreCase);

		/// <summary>
		/// Activate, Deactivate, Validate, Serial and Licenses all get the same JSON-RPC error.
		/// </summary>
		public static string Answer(string path) =>
			"{\"jsonrpc\":\"2.0\",\"id\":null,\"error\":{\"code\":403,\"message\":\"Licence refused\",\"data\":{\"name\":\"LicenseRefused\",\"message\":\"The licence server stand-in refuses every licence request\"}}}";
	}
}
