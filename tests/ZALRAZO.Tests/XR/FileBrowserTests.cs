using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.UI.FileBrowser;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class FileBrowserTests : IDisposable
	{
		/// <summary>
		/// A unique folder per instance. Dispose deletes it only if a test created it.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), "xr-browser-" + Guid.NewGuid().ToString("N"));

		public FileBrowserTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

		/// <summary>
		/// Every child gets a RectTransform first, then the requested components.
		/// </summary>
		static GameObject Child(Transform parent, string name, params Type[] components)
		{
			GameObject go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
			go.transform.SetParent(parent, false);
			return go;
		}

		[Fact]
		public void FileBrowserListsTheFoldersAndFilesOfAFolderAndOpensASubfolder()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "Sessions"));
			File.WriteAllText(Path.Combine(_dir, "notes.txt"), "x");
			File.WriteAllText(Path.Combine(_dir, "Sessions", "s1.dat"), "s");
			GameObject window = new GameObject("Browser", typeof(RectTransform));
			ManualScrollRect scroll = Child(window.transform, "Scroll", typeof(ManualScrollRect)).GetComponent<ManualScrollRect>();
			scroll.viewport = (RectTransform)Child(scroll.transform, "Viewport").transform;
			RectTransform content = (RectTransform)Child(scroll.viewport, "Content").transform;
			Transform label = Child(window.transform, "Path", typeof(TextMeshProUGUI_Wrapper)).transform;
			GameObject row = Child(window.transform, "Row", typeof(Button));
			Child(row.transform, "Label", typeof(TextMeshProUGUI_Wrapper));
			// The row is a template under the window, not under content, so it never shows up
			// among the listed rows.
			row.SetActive(false);
			UIFileBrowser browser = window.AddComponent<UIFileBrowser>();
			// The field is declared on the base UIBrowser, so reflection has to look it up there.
			typeof(UIBrowser).GetField("_displayPathTransform", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(browser, label);
			browser.content = content;
			browser.folderPrefab = browser.filePrefab = row;
			browser.StartCoroutine(browser.AsyncInit());
			PlayerLoop.RunFrames(3);

			browser.path = _dir;

			// Each row is read as its name plus its label. Folders are expected before files.
			string[] Rows() => content.Cast<Transform>().Select(t => t.name + ":" + t.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text).ToArray();
			Assert.Equal(new[] { "dir:Sessions", "file:notes.txt" }, Rows());

			// Clicking the folder row opens it; the new listing shows after one frame.
			content.GetChild(0).GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrame();

			Assert.Equal(Path.Combine(_dir, "Sessions"), browser.currentFilepath);
			Assert.Equal(new[] { "file:s1.dat" }, Rows());
		}

		[Fact]
		public void AdvancedBrowserListsEveryFileWithTheDefaultMaskAgainAfterASubfolderAndAClickIsOneClick()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "Sessions"));
			File.WriteAllText(Path.Combine(_dir, "notes.txt"), "x");
			GameObject window = new GameObject("Browser", typeof(RectTransform));
			ManualScrollRect scroll = Child(window.transform, "Scroll", typeof(ManualScrollRect)).GetComponent<ManualScrollRect>();
			RectTransform content = (RectTransform)Child(scroll.transform, "Content").transform;
			GameObject row = Child(window.transform, "Row", typeof(Button));
			Child(row.transform, "Label", typeof(TextMeshProUGUI_Wrapper));
			UIAdvancedFileBrowser browser = window.AddComponent<UIAdvancedFileBrowser>();
			// Private fields are set on the type that declares them; GetField does not return
			// private fields of a base type.
			void Set(Type type, string field, object value) => type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(browser, value);
			Set(typeof(UIBrowser), "_displayPathTransform", Child(window.transform, "Path", typeof(TextMeshProUGUI_Wrapper)).transform);
			Set(typeof(UIBrowser), "scrollRect", scroll);
			Set(typeof(UIAdvancedFileBrowser), "_folderPrefab", row);
			Set(typeof(UIAdvancedFileBrowser), "_filePrefab", row);
			Set(typeof(UIAdvancedFileBrowser), "_okButton", Child(window.transform, "Ok", typeof(Button)).GetComponent<Button>());
			Set(typeof(UIAdvancedFileBrowser), "_fileName", Child(window.transform, "FileName", typeof(TextMeshProUGUI_Wrapper)).GetComponent<TextMeshProUGUI_Wrapper>());
			browser.content = content;
			int clicks = 0;
			browser.OnFileClickEvent += file => clicks++;

			// Going into the subfolder and back must list the root exactly as a first visit would.
			browser.path = _dir;
			browser.path = Path.Combine(_dir, "Sessions");
			browser.path = _dir;
			PlayerLoop.RunFrame();

			// Only active rows count; inactive children under content are ignored.
			Transform[] rows = content.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
			Assert.Equal(new[] { "dir:Sessions", "file:notes.txt" }, rows.Select(t => t.name + ":" + t.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text));
			rows[1].GetComponent<Button>().onClick.Invoke();
			// One button invoke must raise exactly one file click.
			Assert.Equal(1, clicks);
		}
	}
}
