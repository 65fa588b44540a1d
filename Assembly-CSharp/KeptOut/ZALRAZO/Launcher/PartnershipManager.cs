/*
 * Loads per-partner key/value metadata and the current partner's logo sprite. When allowed, the
 * AsyncInit coroutine refreshes an index file. It then downloads each listed partner's data file
 * into the cache folder and merges the entries into a dictionary keyed partner_key. The static
 * helpers read that dictionary for the partner set in LauncherOptionsSettings, so they depend on
 * Awake having set instance and on AsyncInit having filled the entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using ZALRAZO.Utils.Network;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Launcher
{
	public class PartnershipManager : MonoBehaviour
	{
		public static PartnershipManager instance { get; private set; }

		/// <summary>
		/// This is set to the default sprite when AsyncInit starts. Only LoadCurrentPartnerLogo
		/// replaces it.
		/// </summary>
		public static Sprite loadedPartnerSprite { get; private set; }

		[SerializeField] private Sprite _defaultZalrazoSprite = null;

		/// <summary>
		/// A completion flag shared by the downloads: it is reset before a request, set by the
		/// callback and polled by WaitUntil.
		/// </summary>
		private bool _downloadDone = false;

		/// <summary>
		/// For any key, the first entry loaded is kept and later duplicates are skipped.
		/// </summary>
		public Dictionary<string, PartnerDataEntry> entries { get; private set; } = new Dictionary<string, PartnerDataEntry>();

		//------------------------------

		public enum DataType
		{
			text = 0,
			url = 1,
			sprite = 2
		}

		//------------------------------

		public class PartnerDataEntry
		{
			public string partnerName;

			public string key;
			public DataType type;
			public string value;

			/// <summary>
			/// The integer type is cast directly to DataType, so a value outside 0 to 2 yields an
			/// undeclared enum value rather than an error.
			/// </summary>
			public static PartnerDataEntry FromJson(string partnerName, JSONNode dataNode)
			{
				return new PartnerDataEntry
				{
					partnerName = partnerName,
					key = dataNode["key"],
					value = dataNode["value"],
					type = (DataType)dataNode["type"].AsInt
				};
			}
		}

		//------------------------------

		private void Awake()
		{
			instance = this;
		}

		public IEnumerator AsyncInit()
		{
			loadedPartnerSprite = _defaultZalrazoSprite;

			NotifyManager.SendMessage(this, "UPDATE_LOADING_TEXT", "Récupération des méta-données des distributeurs");

			// Whether or not the index is refreshed, the code below reads whatever file is at
			// partnershipFile, including one left from an earlier run.
			if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
			{
				_downloadDone = false;
				Network.GetFileTask(new Network.URLData("https://support.example/launcher-v2/partnersData.json", RequestType.Get), LauncherStatic.partnershipFile, DownloadCompleted);
				// The HTTP status is not checked. Success is judged only by the file existing and
				// having content.
				yield return new WaitUntil(() => _downloadDone);
			}
			else
			{
				yield return null;
			}

			if (System.IO.File.Exists(LauncherStatic.partnershipFile))
			{
				string data = System.IO.File.ReadAllText(LauncherStatic.partnershipFile);
				yield return null;
				if (!string.IsNullOrEmpty(data))
				{
					JSONNode partnersNode = JSON.Parse(data);
					JSONNode partners = partnersNode["partners"].AsArray;
					// A partner whose data file is missing, empty or unparsable is logged and
					// skipped. A frame is yielded between partners.
					for (int i = 0; i < partners.count; ++i)
					{
						_downloadDone = false;
						JSONNode partner = partners[i].AsObject;
						string partnerName = partner["name"];
						string url = partner["url"];
						// Only the URL's file name is used, so partners whose URLs end in the same
						// file name share one cached file.
						string savedRemoteFile = System.IO.Path.Combine(LauncherStatic.cacheFolder, System.IO.Path.GetFileName(url));

						// Download what we got here
						if (LauncherStatic.globalInternetState)
						{
							Network.GetFileTask(new Network.URLData(url, RequestType.Get), savedRemoteFile, DownloadCompleted);
							yield return new WaitUntil(() => _downloadDone);
						}

						try
						{
							if (System.IO.File.Exists(savedRemoteFile))
							{
								data = System.IO.File.ReadAllText(savedRemoteFile);
								if (!string.IsNullOrEmpty(data))
								{
									partnersNode = JSON.Parse(data);
									JSONNode dataEntries = partnersNode["data"].AsArray;

									for (int j = 0; j < dataEntries.count; ++j)
									{
										PartnerDataEntry entry = PartnerDataEntry.FromJson(partnerName, dataEntries[j].AsObject);
										// For example, partner P with key mainLogo is stored as
										// "P_mainLogo".
										string globalKey = $"{partnerName}_{entry.key}";

										if (!entries.ContainsKey(globalKey))
										{
											entries.Add(globalKey, entry);
										}
									}
								}
								else
								{
									Debug.LogErrorFormat("The file {0} is empty", savedRemoteFile);
								}
							}
							else
							{
								Debug.LogErrorFormat("Unable to find {0}", savedRemoteFile);
							}
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}

						yield return null;
					}
				}
				else
				{
					Debug.LogError("The partner data file is empty");
				}
			}
			else
			{
				Debug.LogError("Unable to find partner data");
			}
		}

		private void DownloadCompleted(System.Net.HttpStatusCode httpStatusCode)
		{
			_downloadDone = true;
		}

		//-----------------------------------

		public static bool ContainsElements(params string[] keys)
		{
			// Returns true only when a partner is set and every key exists for it, stopping at the
			// first missing key. An empty key list returns false.
			string partner = LauncherOptionsSettings.partner;
			bool containsKey = false;
			if (!string.IsNullOrEmpty(partner))
			{
				if (instance.entries != null)
				{
					for (int i = 0; i < keys.Length; ++i)
					{
						string globalKey = $"{partner}_{keys[i]}";
						containsKey = instance.entries.ContainsKey(globalKey);
						if (!containsKey)
						{
							break;
						}
					}
				}
			}

			return containsKey;
		}

		//-----------------------------------

		public static string GetTextData(string key)
		{
			string partner = LauncherOptionsSettings.partner;
			// A missing key yields an empty string. With no partner set, the lookup key becomes
			// "_" followed by the key.
			string finalKey = $"{partner}_{key}";
			string value = string.Empty;

			if (instance.entries != null && instance.entries.ContainsKey(finalKey))
			{
				value = instance.entries[finalKey].value;
			}

			return value;
		}

		//-----------------------------------

		public static bool IsZALRAZO()
		{
			string partner = LauncherOptionsSettings.partner;
			return partner == "ZALRAZO" || string.IsNullOrEmpty(partner);
		}

		//-----------------------------------

		public static List<string> GetAllPartners()
		{
			// Names come from the loaded entries, so a listed partner whose file gave no entries
			// is absent.
			return instance.entries.Select(x => x.Value.partnerName).Distinct().ToList();
		}

		//-----------------------------------

		public static async Task LoadCurrentPartnerLogo()
		{
			string logoURL = GetTextData("mainLogo");
			if (!string.IsNullOrEmpty(logoURL))
			{
				// Check if we got internet and if we can access the data
				Network.URLData urlData = new Network.URLData(logoURL);
				if (LauncherStatic.globalInternetState)
				{
					await Network.CheckForInternetConnectionTaskAsync(urlData);
				}

				// If the URL is not reachable, loadedPartnerSprite is left unchanged and not reset
				// to the default.
				if (urlData.isReachable)
				{
					instance._downloadDone = false;
					string localFile = System.IO.Path.Combine(LauncherStatic.cacheFolder, System.IO.Path.GetFileName(logoURL));
					urlData = new Network.URLData(logoURL, RequestType.Get);

					// Download what we got here
					await Network.GetFileTask(urlData, localFile, PartnerImageDownloaded);

					if (System.IO.File.Exists(localFile))
					{
						byte[] imageData = await System.IO.File.ReadAllBytesAsync(localFile);

						// LoadImage replaces this 2x2 placeholder's size and pixels with the
						// decoded image. If it throws, the default sprite is used instead.
						Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
						try
						{
							texture.LoadImage(imageData);
						}
						catch (Exception ex)
						{
							texture = null;
							Debug.LogException(ex);
						}

						if (texture != null)
						{
							loadedPartnerSprite = LauncherStatic.CreateSprite(texture);
						}
						else
						{
							loadedPartnerSprite = instance._defaultZalrazoSprite;
						}

						// The cached logo is deleted after decoding, so every call downloads it
						// again.
						try
						{
							System.IO.File.Delete(localFile);
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
					else
					{
						Debug.LogError("The mainLogo file cannot found");
						loadedPartnerSprite = instance._defaultZalrazoSprite;
					}
				}
			}
			else
			{
				Debug.LogError("The mainLogo entry cannot be found");
				loadedPartnerSprite = instance._defaultZalrazoSprite;
			}
		}

		private static void PartnerImageDownloaded(System.Net.HttpStatusCode httpStatusCode)
		{
			instance._downloadDone = true;
		}
	}
}
