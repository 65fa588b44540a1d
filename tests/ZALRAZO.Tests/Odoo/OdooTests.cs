using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using OdooServer;
using UnityEngine;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity.License;
using Xunit;
using static ZALRAZO.Odoo.OdooTicket.OdooTicketData;
using LicenseState = ZALRAZO.License.LicenseState;

namespace ZALRAZO.Tests.Odoo
{
	/// <summary>
	/// Sign-in, tickets and licences against the Odoo stand-in (whose licence part refuses everything). One class: the Odoo statics are shared.
	/// </summary>
	public class OdooTests : IDisposable
	{
		const string LOGIN = "jeanne@zalrazo.example", PASSWORD = "secret-7";
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own random cache
		/// folder.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly OdooStandIn _server;
		readonly HttpClient _client;

		public OdooTests()
		{
			Directory.CreateDirectory(_dir);
			// The OS picks a free loopback port, and the listener is stopped so the test server
			// can bind it.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			_server = new OdooStandIn(port, LOGIN, PASSWORD, "Jeanne Dupont");
			OdooLinks.urlBase = _server.url;
			Proxy.CreateEmptyProxyData();
			ZALRAZO.Unity.ThreadSafe.SystemInfo.GetDataFromUnity();
			// These are static hooks. Dispose removes them so later instances do not stack
			// handlers that point at deleted folders.
			OdooRequests.OnGetCacheFolder += CacheFolder;
			LicensePaths.OnGetLicenseFolder += LicenseFolder;
			LicensesActivation.cacheFolder = _dir;
			_client = OdooRequests.GetHttpClient(OdooRequests.TIMEOUT, OdooRequests.DEFAULT_DATABASE);
		}

		string CacheFolder() => _dir;
		string LicenseFolder() => Path.Combine(_dir, "Licenses");

		public void Dispose()
		{
			OdooRequests.OnGetCacheFolder -= CacheFolder;
			LicensePaths.OnGetLicenseFolder -= LicenseFolder;
			_server.Dispose();
			Directory.Delete(_dir, true);
		}

		[Fact]
		public async Task LoginSavesSessionThatIsRestored()
		{
			(JSONNode refused, OdooUser nobody) = await OdooLogin.Login(_client, LOGIN, "wrong", true, null);
			// A refusal returns the server's error JSON and no user.
			Assert.Null(nobody);
			Assert.Equal("odoo.exceptions.AccessDenied", refused["error"]["data"]["name"].value);

			(JSONNode answer, OdooUser user) = await OdooLogin.Login(_client, LOGIN, PASSWORD, true, null);
			Assert.True(user.isLogged);
			Assert.Equal("Jeanne Dupont", user.name);
			Assert.True(File.Exists(OdooRequests.odooSessionFile));

			OdooUser restored = await OdooLogin.TryLoadOdooSession();
			Assert.True(restored.isLogged);
			Assert.Equal("Jeanne Dupont", restored.partnerDisplayName);
			// The saved credentials come back encrypted, and only the Decrypt calls recover the
			// plain text.
			Tuple<string, string> saved = await OdooLogin.TryGetSavedCredentials();
			Assert.Equal(LOGIN, OdooLogin.DecryptLogin(saved.Item1));
			Assert.Equal(PASSWORD, OdooLogin.DecryptPassword(saved.Item2));
		}

		[Fact]
		public async Task LogoutEndsSessionAndDeletesSessionFiles()
		{
			await OdooLogin.Login(_client, LOGIN, PASSWORD, false, null);
			Assert.Equal(1, _server.sessionCount);

			await OdooLogin.Logout(_client, null);
			Assert.Equal(0, _server.sessionCount);
			Assert.False(File.Exists(OdooRequests.odooSessionFile));
			Assert.False(File.Exists(LicensesActivation.licenseCacheFile));
			Assert.Null(await OdooLogin.TryLoadOdooSession());
		}

		[Fact]
		public async Task ForgotPasswordSendsTemporaryPassword()
		{
			var messages = new List<string>();
			// Progress is reported through the callback, and its last message names the login.
			await OdooLogin.SendMagicCode(_client, LOGIN, messages.Add);
			Assert.Equal(new[] { LOGIN }, _server.temporaryPasswordRequests);
			Assert.Contains(LOGIN, messages[messages.Count - 1]);
		}

		[Fact]
		public async Task SupportTicketCarriesItsMetadata()
		{
			Func<string> tag = () => "998";
			Func<string, string> appInfo = table => AppendHTMLTableRow(table, "version", "4.2.0");
			OdooTicketMetaData.OnGetProjectTag += tag;
			OdooTicketMetaData.AppendSoftwareInfo += appInfo;
			// The hooks are static, so finally removes them even if Send throws, and later tests
			// do not inherit this tag or version row.
			try
			{
				var ticket = new OdooTicket.OdooTicketData("jeanne@zalrazo.example", "Dupont", "Jeanne", "Écran noir", "L'application ne démarre pas", "1 rue de l'École", TicketType.bugReport);
				JSONNode answer = await ticket.Send(OdooTicketMetaData.GetSystemInformation(), OdooTicketMetaData.GetProjectTag(null, ticket.ticketType));
				Assert.Equal("HD00001", answer["result"]["ticket"].value);
			}
			finally
			{
				OdooTicketMetaData.OnGetProjectTag -= tag;
				OdooTicketMetaData.AppendSoftwareInfo -= appInfo;
			}
			var sent = _server.tickets[0];
			Assert.Equal("998", sent.GetProperty("project").GetString());
			Assert.Equal("Rapport de Bug", sent.GetProperty("category").GetString());
			string description = sent.GetProperty("description").GetString();
			// The description is an HTML table with one row per name and value.
			Assert.Contains($"<td>hardwareID</td><td>{HardwareInformation.GetHardwareIdentifier()}</td>", description);
			Assert.Contains("<td>version</td><td>4.2.0</td>", description);
			Assert.Equal("Prospection", OdooTicketMetaData.GetProjectTag(null, TicketType.contact));
		}

		[Fact]
		public async Task SerialActivationIsRefusedAndShownNotActivated()
		{
			// Reset clears the licence state that other tests left in the statics.
			LicensesActivation.Reset();
			LicensesActivation.AddProduct("ZALRAZO.Unity.demoapp", 101);
			await LicensesActivation.ValidateLicencesFromCache(null);
			LicenseData demo = LicensesActivation.GetApplicationLicenseData(101);
			ApplicationLicenseState state = await LicensesActivation.ValidateLicenseData(_client, demo, "ABCDE-FGHIJ-KLMNO-PQRST", 1, HardwareInformation.GetHardwareIdentifier(), new List<string> { "CLASSIC" }, null);
			Assert.NotEqual(ApplicationLicenseState.activated, state);

			Assert.False(await LicensesActivation.ActivateSerial(_client, 101, 0));
			Assert.False(LicensesActivation.CheckLicenseActivated(101, "classic"));
			// A refused activation writes no licence file.
			Assert.False(File.Exists(LicensePaths.GetLicenseFilePath(101)));

			// The program's own licence of an application: awaits come back on the player's frames.
			SynchronizationContext context = SynchronizationContext.Current;
			// ApplicationLicense's awaits resume on the player's frames. The player loop and the
			// original context are restored in finally for later tests.
			try
			{
				ApplicationLicense license = new GameObject("license").AddComponent<ApplicationLicense>();
				license.OnLicenseCheck += _ => ZALRAZO.License.LicenseCheck.Accepted;
				// Pump runs frames until the task ends, since its continuations only progress
				// inside RunFrame.
				Pump(license.Init(false));
				Assert.True(license.firstInitDone);
				Task<bool> activation = license.RunNetworkPassOrLicenseActivation();
				Pump(activation);
				Assert.False(activation.Result);
				Assert.Equal(LicenseState.Invalid, license.licenseState);
				Assert.False(license.classicSupported);
			}
			finally
			{
				PlayerLoop.Reset();
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}

		static void Pump(Task task)
		{
			// This waits at most 2000 frames with 5 ms sleeps, about 10 s plus frame time, before
			// the assert fails.
			for (int i = 0; i < 2000 && !task.IsCompleted; i++) { PlayerLoop.RunFrame(); Thread.Sleep(5); }
			Assert.True(task.IsCompletedSuccessfully);
		}

		[Fact]
		public async Task LicenceCacheIsWrittenAndReadBack()
		{
			LicensesActivation.Reset();
			LicensesActivation.AddProduct("ZALRAZO.Unity.demoapp", 101);
			Assert.False(await LicensesActivation.ValidateLicencesFromCache(null));
			await LicensesActivation.ValidateLicenseData(_client, LicensesActivation.GetApplicationLicenseData(101), "ABCDE-FGHIJ-KLMNO-PQRST", 1, HardwareInformation.GetHardwareIdentifier(), new List<string> { "CLASSIC" }, null);
			await LicensesActivation.ActivateSerial(_client, 101, 0);
			Assert.True(File.Exists(LicensesActivation.licenseCacheFile));
			// With the in-memory states dropped, the next validation can only come from the cache
			// file.
			LicensesActivation.ClearLicenseStates();
			Assert.True(await LicensesActivation.ValidateLicencesFromCache(null));
			// A serial the server refused is not kept in the cache.
			Assert.Empty(LicensesActivation.GetApplicationLicenseData(101).serials);

			// An entry of another machine is read back, but not as activated here.
			string entry = "{\"cache\":[{\"appRefID\":\"ZALRAZO.Unity.demoapp\",\"packID\":\"\",\"hardwareID\":\"OTHER-MACHINE\",\"serial\":\"ABCDE-FGHIJ-KLMNO-PQRST\",\"expirationDate\":0,\"lastValidationDate\":" + DateTime.UtcNow.Ticks + ",\"validityDays\":30,\"systems\":[\"CLASSIC\"]}]}";
			// The entry is written encrypted, like the cache file it replaces.
			File.WriteAllText(LicensesActivation.licenseCacheFile, Encrypter.Encrypt(entry, "PASS"));
			LicensesActivation.ClearLicenseStates();
			Assert.True(await LicensesActivation.ValidateLicencesFromCache(null));
			SerialData serial = LicensesActivation.GetApplicationLicenseData(101).serials[0];
			Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST", serial.serial);
			Assert.Equal(ApplicationLicenseState.exists, serial.licenseState);
			Assert.True(serial.ContainsSystem("classic"));
			// lastValidationDate is now and validityDays is 30, so the next validation falls 30
			// days from today.
			Assert.Equal(DateTime.UtcNow.Date.AddDays(30), LicensesActivation.GetNextValidationDate(101).Date);
		}

		[Fact]
		public async Task HardwareIdentifierComesFromTheDevice()
		{
			string id = HardwareInformation.GetHardwareIdentifier();
			Assert.Equal(UnityEngine.SystemInfo.deviceUniqueIdentifier, id);
			Assert.Equal(id, await HardwareInformation.GetHardwareIdentifierAsync());
			Assert.Equal(id, HardwareInformation.GetSystemInformationsAsJson()["telemetry"]["SystemInfo"]["deviceUniqueIdentifier"].value);
		}
	}
}
