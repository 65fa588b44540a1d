using System.Net;
using System.Net.Sockets;
using OdooServer;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Odoo;
using ZALRAZO.Tests.Launcher;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Odoo
{
	/// <summary>
	/// The launcher's own login and ticket screens (its "launcherPopup" addressables), filled and pressed as a person does, against the Odoo stand-in.
	/// </summary>
	[Collection("PlayerLoop")]
	public class OdooScreensTests : LauncherEnv, System.IDisposable
	{
		/// <summary>
		/// The test server accepts only this login and password.
		/// </summary>
		const string LOGIN = "demo@zalrazo.example", PASSWORD = "demo-password";
		readonly OdooStandIn _server;
		readonly UserOdooLogin _login;

		public OdooScreensTests()
		{
			// Binding to port 0 makes the OS pick a free loopback port, and the listener is
			// stopped so the test server can take that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			_server = new OdooStandIn(port, LOGIN, PASSWORD, "Demo ZALRAZO");
			// Every Odoo request the screens send goes to the test server from here on.
			OdooLinks.urlBase = _server.url;
			Proxy.CreateEmptyProxyData();
			ZALRAZO.Unity.ThreadSafe.SystemInfo.GetDataFromUnity();
			// The manager starts locked; unlocking it lets the prefabs' async inits run.
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
			// The static part is initialised before any login prefab is instantiated.
			Run(UserOdooLogin.StaticInit());
			Transform root = new GameObject("LauncherRoot", typeof(RectTransform), typeof(Canvas)).transform;
			_login = Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("UserOdooLogin").WaitForCompletion(), root).GetComponent<UserOdooLogin>();
			Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("UIOdooTicket").WaitForCompletion(), root);
			// Each test starts only once both screens have finished their async init.
			RunUntil(() => _login.asyncInitDone && UIOdooTicket.instance != null && UIOdooTicket.instance.asyncInitDone);
		}

		/// <summary>
		/// Because the class implements IDisposable itself, this method hides the base Dispose and
		/// is the one xUnit calls; it shuts the server down, then runs the base cleanup.
		/// </summary>
		public new void Dispose()
		{
			_server.Dispose();
			base.Dispose();
		}

		static void Type(Transform field, string text) => field.GetComponent<TextMeshProInputField_Wrapper>().text = text;
		static string Text(Transform screen, string name) => screen.Find(name).GetComponent<TextMeshProUGUI_Wrapper>().text;
		static void Press(Transform button) => button.GetComponent<Button>().onClick.Invoke();

		[Fact]
		public void LoginScreenSignsIn()
		{
			_login.Show();
			Type(_login.transform.Find("Login"), LOGIN);
			Type(_login.transform.Find("Password"), PASSWORD);
			Assert.True(_login.transform.Find("LoginButton").gameObject.activeInHierarchy); // typing hides only its loading image
			Press(_login.transform.Find("LoginButton"));
			// The screen shows this state once the sign-in round trip has ended.
			RunUntil(() => Text(_login.transform, "State") == "En attente...");

			Assert.Equal(1, _server.sessionCount);
			Assert.True(_login.currentUser.isLogged);
			Assert.Equal("Demo ZALRAZO", _login.currentUser.name);
			// The licence stand-in refuses the user's licences: signed in, the screen reports it and stays open.
			Assert.Equal("Échec de l'activation des licences", Text(_login.transform, "ErrorMessage"));
		}

		[Fact]
		public void ForgotPasswordOpensTheResetPage()
		{
			Press(_login.transform.Find("Forgot"));
			Assert.Contains(_server.url + "/web/reset_password", PlayerLoop.openedUrls);
		}

		[Fact]
		public void LogoutPopupEndsTheSession()
		{
			Type(_login.transform.Find("Login"), LOGIN);
			Type(_login.transform.Find("Password"), PASSWORD);
			Press(_login.transform.Find("LoginButton"));
			RunUntil(() => _server.sessionCount == 1 && System.IO.File.Exists(LauncherStatic.odooSessionFile));
			LogoutPopup logout = Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("LogoutPopup").WaitForCompletion(), _login.transform.parent).GetComponent<LogoutPopup>();
			RunUntil(() => logout.asyncInitDone);
			Press(logout.transform.Find("Validate"));
			RunUntil(() => Text(logout.transform, "Message") == "Déconnexion... OK !");

			Assert.Equal(0, _server.sessionCount);
			Assert.False(System.IO.File.Exists(LauncherStatic.odooSessionFile));
		}

		/// <summary>
		/// These private fields are looked up by name, so renaming one fails only when the test
		/// runs.
		/// </summary>
		static T Field<T>(object o, string name) => (T)typeof(UIOdooTicket).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

		[Fact]
		public void TicketScreenSendsATicket()
		{
			Press(_login.transform.Find("Contact"));
			UIOdooTicket ticket = UIOdooTicket.instance;
			Assert.Equal(OdooTicket.OdooTicketData.TicketType.contact, ticket.ticketType);
			// Choosing the first dropdown entry switches the ticket type from contact to bug
			// report.
			ticket.transform.Find("TicketType").GetComponent<TMPro.TMP_Dropdown>().value = 0; // the list's first entry
			Assert.Equal(OdooTicket.OdooTicketData.TicketType.bugReport, ticket.ticketType);
			foreach ((string field, string text) in new[] { ("_lastName", "Dupont"), ("_firstName", "Jeanne"), ("_emailTransform", "jeanne@zalrazo.example"), ("_messageTitleTransform", "Écran noir"), ("_messageContentTransform", "Rien ne s'affiche"), ("_addressTransform", "1 rue de l'École"), ("_schoolTransform", "Lycée Curie") })
				Type(Field<Component>(ticket, field).transform, text);
			Assert.True(Field<Button>(ticket, "_sendButton").interactable);
			Press(ticket.transform.Find("Send")); // its onClick calls UIOdooTicket.Send, set in the prefab
			Transform result = Field<Transform>(ticket, "_resultTransform");
			RunUntil(() => _server.tickets.Count > 0 && result.gameObject.activeSelf);

			Assert.Equal("Écran noir", _server.tickets[0].GetProperty("subject").GetString());
			// The server receives the category as a French label.
			Assert.Equal("Rapport de Bug", _server.tickets[0].GetProperty("category").GetString());
			Assert.Contains("<td>Établissement</td><td>Lycée Curie</td>", _server.tickets[0].GetProperty("description").GetString());
			Assert.Contains("HD00001", result.GetComponent<TextMeshProUGUI_Wrapper>().text);
		}

		[Fact]
		public void EnterDuringASignInStartsNoSecondOne()
		{
			_login.Show();
			Type(_login.transform.Find("Login"), LOGIN);
			Type(_login.transform.Find("Password"), PASSWORD);
			Press(_login.transform.Find("LoginButton"));
			UIOdooLoginView view = (UIOdooLoginView)typeof(UserOdooLogin).GetField("_loginView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_login);
			// The key is released in finally, so a failing Update does not leave Enter held for
			// later tests.
			UnityEngine.InputSystem.Keyboard.current.enterKey.SetPressed(true);
			try { view.Update(); } // what the login screen runs each frame
			finally { UnityEngine.InputSystem.Keyboard.current.enterKey.SetPressed(false); }
			// The server is given time to see a second session; the count must still be 1
			// afterwards.
			RunUntil(() => _server.sessionCount > 1, 3);

			Assert.Equal(1, _server.sessionCount);
		}
	}
}
