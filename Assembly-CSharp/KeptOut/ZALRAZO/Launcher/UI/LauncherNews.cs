/*
 * Runs a launcher news carousel of at most five stories. Each story has a title, details, a
 * background image handed to a parallax, an optional picto and a dot button. AsyncInit wires the
 * buttons and events, then runs the LoadNews coroutine. LoadNews downloads a JSON manifest when
 * support is reachable, or reads the copy already on disk. It then fetches or reads each story's
 * image and picto strictly one at a time: network callbacks find the story through
 * _currentLoadIndex and release the coroutine through _downloadDone. Reload requests that arrive
 * mid-load are queued into a single rerun. FixedUpdate auto-advances the carousel, and the pointer
 * handlers drive the parallax and slide the navigation arrows.
 */
using ZALRAZO.Licenses;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.UnityEngineExtensions;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Network;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Utils.Network;

namespace ZALRAZO.Launcher.UI
{
	public class LauncherNews : MonoBehaviour, IAsyncInitable,IPointerEnterHandler,IPointerMoveHandler,IPointerExitHandler
	{
		/// <summary>
		/// Seconds between automatic advances; UpdateDisplayedNews also uses it as the width of the
		/// active dot.
		/// </summary>
		private const float __SWITCH_TIME = 20.0f;
		public bool asyncInitDone { get; private set; }
		public string asyncInitFamily => "501_LOADING_UI_NEWS";

		[SerializeField, Required()]
		private Image _pictoImage = null;
		[SerializeField, Required()]
		private TMPro.TextMeshProUGUI _title = null;
		[SerializeField, Required()]
		private TMPro.TextMeshProUGUI _details = null;
		[SerializeField, Required()]
		private Button _moreButton = null;

		[SerializeField, Required()]
		private Button _next = null;
		/// <summary>
		/// Child graphic of the next button. It rests at x=425 while hidden and is tweened to 0
		/// when the cursor nears the right edge.
		/// </summary>
		private RectTransform _nextButtonImage = null;
		/// <summary>
		/// Tween currently moving the next arrow; it is killed before a new one starts and cleared
		/// on completion.
		/// </summary>
		Sequence _nextSequence;
		private bool _nextDisplayed = false;
		[SerializeField, Required()]
		private Button _previous = null;
		private RectTransform _previousButtonImage = null;
		Sequence _previousSequence;
		private bool _previousDisplayed = false;
		[SerializeField, Required()]
		private Transform _dotsParent = null;
		[SerializeField, Required()]
		private GameObject _dotPrefab = null;
		[SerializeField, Required()]
		private Sprite _noInternetSprite = null;
		[SerializeField, Required()]
		private Sprite _noInternetParallax = null;

		[SerializeField, Required()]
		private Button _showNewsButton = null;
		[SerializeField, Required()]
		private Sprite _showNewsSprite = null;
		[SerializeField, Required()]
		private Sprite _hideNewsSprite = null;

		[Header("Parallax")]
		[SerializeField]
		private Parallax _parallax = null;
		
		/// <summary>
		/// Stories indexed like the dots, with the last manifest entry at index 0; a slot stays
		/// null when its entry could not be read.
		/// </summary>
		private NewsData[] _displayedNews = null;
		/// <summary>
		/// Dot buttons are kept across reloads, so the list can be longer than the current story
		/// count; unused dots are deactivated.
		/// </summary>
		private List<Button> _newsDots = null;
		/// <summary>
		/// Starts at -1 so that the first UpdateDisplayedNews(0) is not skipped as "already shown".
		/// </summary>
		private int _currentNews = -1;
		/// <summary>
		/// Raised by the download callbacks and polled by WaitUntil; LoadNews resets it before each
		/// download.
		/// </summary>
		private bool _downloadDone = false;
		/// <summary>
		/// Index of the story whose files are being fetched; the completion callbacks use it to
		/// know which slot to fill.
		/// </summary>
		private int _currentLoadIndex = 0;
		/// <summary>
		/// Set while LoadNews runs; RequestLoadNews then only raises _reloadRequested instead of
		/// starting a second, overlapping load.
		/// </summary>
		private bool _loadRunning = false;
		private bool _reloadRequested = false;
		private bool _panelHidden = false;
		/// <summary>
		/// Time.fixedTime of the next automatic advance; a negative value means no advance has been
		/// scheduled yet.
		/// </summary>
		private float _nextEvent = -1.0f;
		/// <summary>
		/// True while the pointer is over the panel; auto-advance waits while it is set.
		/// </summary>
		private bool _entered = false;

		public void Awake()
		{
			// Registration makes the initializer manager drive AsyncInit, with ordering value 1.
			AsyncInitializerManager.Register(this, order: 1, "Chargement des actualités");
		}

		public void OnDestroy()
		{
			AsyncInitializerManager.Unregister(this);
		}

		/// <summary>
		/// Auto-advance only starts once the manager reports that no initialization is pending and
		/// the panel is shown. The first call only arms the timer, so the first switch comes 20 s
		/// after init. If the time expires while hovering, the switch fires on the first fixed step
		/// after the pointer leaves.
		/// </summary>
		private void FixedUpdate()
		{
			if (AsyncInitializerManager.instance.needInit==false && _panelHidden==false)
			{
				if(_nextEvent < 0.0f)
				{
					_nextEvent = Time.fixedTime + __SWITCH_TIME;
				}//if
				else
				{
					if (Time.fixedTime >= _nextEvent && _entered == false)
					{
						OnClickNext();
						_nextEvent = Time.fixedTime + __SWITCH_TIME;
					}//if
				}//else
			}//if
		}//FixedUpdate

		/// <summary>
		/// The initial yield lets other initializers run first. asyncInitDone is raised only after
		/// the first LoadNews has finished.
		/// </summary>
		public IEnumerator AsyncInit()
		{
			yield return null;
			
			_showNewsButton.onClick.AddListener(OnClickHidePanel);

			// Subscribed before the first load, so a state change during that load is queued
			// through _reloadRequested.
			LauncherStatic.OnInternetStateChanged += InternetStateChanged;

			// Both arrows start slid out of view, at +425 and -425;
			// CheckNavigationButtonsVisibility brings them to 0.
			_nextButtonImage = _next.transform.GetChild(0).transform as RectTransform;
			(_nextButtonImage.transform as RectTransform).anchoredPosition = new Vector2(425 , 0);
			_next.onClick.AddListener(OnClickNext);
			if (XREnvironment.isCave)
			{
				// In a cave environment both arrow buttons get half their configured size.
				_next.GetComponent<IUIManualLayoutElement>().fixedSize = _next.GetComponent<IUIManualLayoutElement>().fixedSize / 2;
				_previous.GetComponent<IUIManualLayoutElement>().fixedSize = _previous.GetComponent<IUIManualLayoutElement>().fixedSize / 2;
			}
			_previousButtonImage = _previous.transform.GetChild(0).transform as RectTransform;
			_previous.onClick.AddListener(OnClickPrevious);
			(_previousButtonImage.transform as RectTransform).anchoredPosition = new Vector2(-425 , 0);

			
			_moreButton.onClick.AddListener(OnClickMoreInfo);
			// The parallax is initialised and NotifyManager messages are accepted only after the
			// first load has completed.
			yield return LoadNews();
			_parallax.Init(this.transform as RectTransform);
			NotifyManager.instance.OnMessage += OnMessage;
			asyncInitDone = true;
		}

		private void Rebuild()
		{
			GetComponent<IUIManualLayout>().Rebuild();
		}

		private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			// An outside request to reload goes through the same queuing as internet state
			// changes.
			if (message == "REQUEST_RELOAD_NEWS")
			{
				RequestLoadNews();
			}//if
		}//OnMessage

		private IEnumerator LoadNews()
		{
			// Set before the first yield so that any request arriving while loading is queued
			// rather than started.
			_loadRunning = true;
			yield return null;

			if(XREnvironment.isCave == true)
            {
				_title.enableAutoSizing = true;
            }

			_downloadDone = false;
			// The manifest is downloaded only when support is reachable and the skip flag is off;
			// otherwise the file left on disk by an earlier run is used.
			if (LauncherStatic.isZALRAZOSupportReachable == true && LauncherStatic.skipInternetCheckWhenLoading == false)
			{
				LauncherStatic.UpdateLoadingTexts("Chargement des actualités : Téléchargement du manifeste");
				Network.URLData urlData = new Network.URLData("https://public-support.example/launcher-v2/news/news.json", RequestType.GET);
				Network.GetFileTask(urlData, LauncherStatic.newsFile, JsonDownloadCompleted);
				// JsonDownloadCompleted ignores the HTTP status; success is judged afterwards by
				// reading the file.
				yield return new WaitUntil(() => _downloadDone == true);
			}
			else
			{
				LauncherStatic.UpdateLoadingTexts("Chargement des actualités : Lecture du manifeste");
			}//else

			// A missing file, empty content, a parse exception or a missing "news" array all lead
			// to the fallback branch with its error texts.
			bool jsonMtdLoaded = true;
			if (File.Exists(LauncherStatic.newsFile) == false)
            {
				jsonMtdLoaded = false;
            }

			string manifestContent = string.Empty;
			JSONArray newsNode = null;
			if (jsonMtdLoaded == true)
			{
				try
				{
					manifestContent = File.ReadAllText(LauncherStatic.newsFile);
					if (string.IsNullOrEmpty(manifestContent) == true)
                    {
						jsonMtdLoaded = false;
                    }
					else
					{
						newsNode = JSONNode.Parse(manifestContent)["news"].AsArray;
						jsonMtdLoaded = newsNode != null;
					}//else
				}//try
				catch(Exception e)
				{
					jsonMtdLoaded = false;
					UnityEngine.Debug.LogException(e);
				}//catch
			}//if

			if (jsonMtdLoaded == true)
			{
				_next.interactable = true;
				_previous.interactable = true;
				// The array is sized to the whole manifest, but only the first five slots are ever
				// filled. For example, 8 entries give length 8 with slots 5 to 7 left null.
				_displayedNews = new NewsData[newsNode.count];
				if (_newsDots == null)
				{
					_newsDots = new List<Button>(newsNode.count);
				}
				else
				{
					// Old dots are hidden here and reactivated one by one as their stories load,
					// so stale dots disappear after a shorter manifest.
					for (int newsNodeIndex = 0; newsNodeIndex < _newsDots.Count; newsNodeIndex++)
					{
						_newsDots[newsNodeIndex].gameObject.SetActive(false);
					}//for
				}//else
				// Entries are read from the end of the manifest backwards, so the last JSON entry
				// becomes story 0.
				int sourceNewsNodeIndex = newsNode.count - 1;
				for (int newsNodeIndex = 0; newsNodeIndex < newsNode.count; newsNodeIndex++)
				{
					// Only five stories are kept, matching the wrap-around at 5 in OnClickNext and
					// at 4 in OnClickPrevious.
					if (newsNodeIndex < 5)
                    {
						JSONNode newsDataJson = newsNode[sourceNewsNodeIndex].AsObject;
						sourceNewsNodeIndex--;
						NewsData newsData = null;
						// If ReadFromJSON throws, newsData stays null and the slot is skipped. If
						// a URL Replace throws after parsing, the exception is logged but the
						// story is still used.
						try {
							 newsData = NewsData.ReadFromJSON(newsDataJson);
							newsData.imageURL = newsData.imageURL.Replace('\\', '/');
							newsData.pictoURL = newsData.pictoURL.Replace('\\', '/');
							
						}
						catch(Exception e)
                        {
							UnityEngine.Debug.LogException(e);
                        }

						if (newsData != null)
						{
							// Keeps dot i aligned with story i when earlier slots were skipped.
							// For example, if story 1 failed, then at index 2 the list holds one
							// dot: one hidden filler is added, then a new visible dot.
							while (newsNodeIndex > _newsDots.Count)
							{
								GameObject fillerDot = Instantiate(_dotPrefab, _dotsParent);
								// A new child is created last; moving it to childCount-2 keeps the
								// parent's final child at the end.
								fillerDot.transform.SetSiblingIndex(_dotsParent.childCount - 2);
								fillerDot.SetActive(false);
								_newsDots.Add(fillerDot.GetComponent<Button>());
							}//while
							if (newsNodeIndex >= _newsDots.Count)
							{
								GameObject dotObject = Instantiate(_dotPrefab, _dotsParent);
								dotObject.transform.SetSiblingIndex(_dotsParent.childCount - 2);
								_newsDots.Add(dotObject.GetComponent<Button>());
							}//if
							else
							{
								_newsDots[newsNodeIndex].gameObject.SetActive(true);
							}//else
							// The loop counter is copied so that each listener captures its own
							// index.
							int dot = newsNodeIndex;
							_newsDots[newsNodeIndex].onClick.AddListener(() => { OnClickNewsDot(dot); });
							_newsDots[newsNodeIndex].GetComponent<UIAdvancedHighlightInformation>().text = newsData.title;

							_displayedNews[newsNodeIndex] = newsData;

							// Online path: the image and then the picto are fetched in sequence,
							// each one waiting on _downloadDone before the next starts.
							if (LauncherStatic.isZALRAZOSupportReachable == true && LauncherStatic.skipInternetCheckWhenLoading == false)
							{
								LauncherStatic.UpdateLoadingTexts($"Chargement des actualités : Téléchargement {newsNodeIndex} / { newsNode.count }");
								// Must be set before starting the download, because the completion
								// callbacks read it to find the target slot.
								_currentLoadIndex = newsNodeIndex;
								_downloadDone = false;
								Network.URLData urlImageData = new Network.URLData(newsData.imageURL);
								// The reachability check runs only when the global internet state
								// is true; otherwise the fresh URLData's own isReachable decides.
								if (LauncherStatic.globalInternetState == true)
								{
									Network.CheckForInternetConnectionTaskAsync(urlImageData);
									yield return urlImageData.WaitForValidation();
								}//if

								try
                                {
									if (urlImageData.isReachable == true)
                                    {
										urlImageData = new Network.URLData(newsData.imageURL, RequestType.GET /*Test HEAD not supported*/);
										// The file is saved under the URL's file name in the news
										// folder, and FinalizeImageDownload rebuilds that same
										// path to read it.
										Network.GetFileTask(urlImageData, Path.Combine(LauncherStatic.newsFolder, Path.GetFileName(newsData.imageURL)), ImageDownloadCompleted);
									}
									else
                                    {
										// Marks the step done so the wait below cannot block
										// forever when the image host is unreachable.
										_downloadDone = true;
									}//else
								}
								catch (Exception e)
                                {
									_downloadDone = true;
									UnityEngine.Debug.LogException(e);
								}

								// Released only at the end of FinalizeImageDownload, after the
								// sprite has been assigned.
								yield return new WaitUntil(() => _downloadDone == true);
								_downloadDone = false;
								urlImageData = new Network.URLData(newsData.pictoURL);
								if (LauncherStatic.globalInternetState == true)
								{
									Network.CheckForInternetConnectionTaskAsync(urlImageData);
									yield return urlImageData.WaitForValidation();
								}//if

								try
								{
									if (urlImageData.isReachable == true)
                                    {
										urlImageData = new Network.URLData(newsData.pictoURL, RequestType.GET /*Test HEAD not supported*/);
										Network.GetFileTask(urlImageData, Path.Combine(LauncherStatic.newsFolder, Path.GetFileName(newsData.pictoURL)), PictoDownloadCompleted);
									}
									else
                                    {
										_downloadDone = true;
									}//else
								}
								catch (Exception e)
								{
									_downloadDone = true;
									UnityEngine.Debug.LogException(e);
								}

								// PictoDownloadCompleted decodes the picto synchronously inside
								// the callback, so the picto is set before this wait resumes.
								yield return new WaitUntil(() => _downloadDone == true);
							}
							else
							{
								// Offline path: only files already cached in the news folder are
								// used; a missing file leaves the sprite null.
								LauncherStatic.UpdateLoadingTexts($"Chargement des actualités : Chargement des images {newsNodeIndex} / { newsNode.count }");
								_currentLoadIndex = newsNodeIndex;
								//lecture depuis le répertoire d'actualités
								string imageName = Path.GetFileName(_displayedNews[_currentLoadIndex].imageURL);
								string imagePath = Path.Combine(LauncherStatic.newsFolder, imageName);
								if (File.Exists(imagePath) == true)
								{
									byte[] fileData = File.ReadAllBytes(imagePath);
									// A 2x2 texture is only a placeholder; LoadImage resizes it to
									// the decoded file's dimensions.
									Texture2D imageTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									// The yields around decoding and sprite creation spread the
									// heavy work over several frames.
									yield return null;

									try
									{
										imageTexture.LoadImage(fileData);
									}
									catch (Exception e)
									{
										imageTexture = null;
										UnityEngine.Debug.LogException(e);
									}

									if (imageTexture != null)
									{
										yield return null;
										Sprite imageSprite = LauncherStatic.CreateSprite(imageTexture);
										yield return null;
										_displayedNews[_currentLoadIndex].loadedSprite = imageSprite;
									}
								}
								else
								{
									// A null sprite reaches the parallax as-is, and
									// UpdateDisplayedNews hides the picto when there is none.
									_displayedNews[_currentLoadIndex].loadedSprite = null;
								}//else

								//picto
								imageName = Path.GetFileName(_displayedNews[_currentLoadIndex].pictoURL);
								imagePath = Path.Combine(LauncherStatic.newsFolder, imageName);
								if (File.Exists(imagePath) == true)
								{
									byte[] fileData = File.ReadAllBytes(imagePath);
									Texture2D imageTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
									yield return null;
									
									try
									{
										imageTexture.LoadImage(fileData);
									}
									catch (Exception e)
									{
										imageTexture = null;
										UnityEngine.Debug.LogException(e);
									}

									if (imageTexture != null)
									{										
										yield return null;
										Sprite imageSprite = LauncherStatic.CreateSprite(imageTexture);
										yield return null; //Laisse un tic cpu
										_displayedNews[_currentLoadIndex].loadedPicto = imageSprite;
									}
								}
								else
								{
									_displayedNews[_currentLoadIndex].loadedPicto = null;
								}//else
							}//else
						}//if
					}//if
				}//for
			}
			else
			{
				// An empty array turns navigation into a no-op display: UpdateDisplayedNews only
				// updates the index because of its length guard.
				_displayedNews = Array.Empty<NewsData>();

				_pictoImage.sprite = _noInternetSprite;

				_next.interactable = false;
				_previous.interactable = false;

				_parallax.ChangeImage(_noInternetParallax);

				// The message distinguishes having no connection at all from the news simply
				// failing to load.
				if (LauncherStatic.globalInternetState == false)
				{
					_title.text = "Pas de connexion internet / Restrictions réseau";
					_details.text       = string.Format("Afin d'avoir nos dernières actualités et mises à jour des applications, connectez l'appareil à internet et relancez e-space ZALRAZO. Vérifiez également que vous n'avez pas un pare feu sur votre réseau qui bloque les url suivantes \"{0}\" ou \"{1}\". Assurez-vous que les paramètres de proxy dans les options de l'e-space ZALRAZO soient corrects", "https://store.example", "https://public-support.example");
				}//if
				else
				{
					_title.text   = "Impossible de récupérer les news";
					_details.text = string.Format("Il y a un problème pour récupérer les actualités. Afin d'avoir nos dernières actualités et mises à jour des applications, connectez l'appareil à internet et relancez e-space ZALRAZO. Vérifiez également que vous n'avez pas un pare feu sur votre réseau qui bloque les url suivantes \"{0}\" ou \"{1}\". Assurez-vous que les paramètres de proxy dans les options de l'e-space ZALRAZO soient corrects", "https://store.example", "https://public-support.example");
				}//else
			}//else

			// The dot count may have changed, so the layout is rebuilt before the first story is
			// shown.
			Rebuild();

			yield return null;

			// The first filled slot is shown. For example, if entry 0 failed, story 1 appears; if
			// none loaded, the texts set above stay.
			int firstNews = Array.FindIndex(_displayedNews, news => news != null);
			if (firstNews >= 0)
			{
				// If _currentNews is already the first filled story from an earlier load,
				// UpdateDisplayedNews skips the refresh, so reloaded content for it does not replace
				// what is shown until another story is picked.
				UpdateDisplayedNews(firstNews);
			}

			// The guard is released before the queued reload starts; any number of requests made
			// during the load collapse into one rerun.
			_loadRunning = false;
			if (_reloadRequested == true)
			{
				_reloadRequested = false;
				StartCoroutine(LoadNews());
			}//if
		}//LoadNews

		/// <summary>
		/// Refreshes the texts, parallax, picto, more-info button and dot styles only when the
		/// index changes, and only for indices below the array length. The layout is rebuilt in
		/// every case.
		/// </summary>
		private void UpdateDisplayedNews(int newsID)
		{
			if (_currentNews != newsID)
			{
				_currentNews = newsID;
				if (_currentNews < _displayedNews.Length)
				{
					_title.text    = _displayedNews[_currentNews].title;
					_details.text  = _displayedNews[_currentNews].details;
					_parallax.ChangeImage(_displayedNews[_currentNews].loadedSprite);

					// The picto object is shown only when a picto sprite was loaded.
					_pictoImage.gameObject.SetActive(_displayedNews[_currentNews].loadedPicto != null);
					_pictoImage.sprite = _displayedNews[_currentNews].loadedPicto;
					// In a cave environment the front overlay screen mirrors the story's
					// background image.
					if (XREnvironment.isCave == true)
					{
						OverlayCaveScreen overlay = OverlayCaveScreen.GetOverlayCaveScreen(OverlayCaveScreen.Side.front);
						if (overlay != null)
                        {
							overlay.contentType = OverlayCaveScreen.ContentType.news;
							overlay.SetImageSprite(_displayedNews[_currentNews].loadedSprite);
						}//if
					}//if	
					_moreButton.gameObject.SetActive(_displayedNews[_currentNews].displayMoreInformationButton);
					(_newsDots[_currentNews].targetGraphic as Image).color = Color.white;
					// The active dot is widened to 20 and turned white; the others are set to
					// width 10 and grey.
					_newsDots[_currentNews].targetGraphic.GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(__SWITCH_TIME, 0);
					for (int i = 0; i < _newsDots.Count; ++i)
					{
						if (_currentNews != i)
						{
							(_newsDots[i].targetGraphic as Image).color = new Color32(179, 179, 179, 255);
							_newsDots[i].targetGraphic.GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(10f, 0);
						}
					}
				}
			}
			Rebuild();
		}//UpdateDisplayedNews
		
		/// <summary>
		/// The status code is ignored; LoadNews decides whether the download worked by reading the
		/// file.
		/// </summary>
		public void JsonDownloadCompleted(HttpStatusCode httpStatusCode)
		{
			_downloadDone = true;
		}//JsonDownloadCompleted

		/// <summary>
		/// Decoding runs in a coroutine, so _downloadDone is raised only after the sprite exists.
		/// </summary>
		public void ImageDownloadCompleted(HttpStatusCode httpStatusCode)
		{
			StartCoroutine(FinalizeImageDownload());
		}

		/// <summary>
		/// Decodes the downloaded image of story _currentLoadIndex into its loadedSprite. If
		/// building the large DXT1 texture throws, it falls back to a 2x2 ARGB32 texture that
		/// LoadImage resizes.
		/// </summary>
		private IEnumerator FinalizeImageDownload()
		{
			string imageName = Path.GetFileName(_displayedNews[_currentLoadIndex].imageURL);
			string imagePath = Path.Combine(LauncherStatic.newsFolder, imageName);
			if (File.Exists(imagePath) == true)
			{
				byte[] fileData = File.ReadAllBytes(imagePath);
				yield return null;
				Texture2D imageTexture = null;
				try
				{
					imageTexture = new Texture2D(4096, 1024, TextureFormat.DXT1, false);
					imageTexture.LoadImage(fileData);
				}//try
				catch(Exception e)
                {
					UnityEngine.Debug.LogException(e);
					imageTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
					imageTexture.LoadImage(fileData);
				}//catch

				yield return null;
				try
                {
					if (imageTexture != null)
					{						
						Sprite imageSprite = LauncherStatic.CreateSprite(imageTexture);
						_displayedNews[_currentLoadIndex].loadedSprite = imageSprite;
					}//if
					else
					{
						// Sprite creation failures fall back to the no-internet parallax sprite
						// rather than leaving the slot empty.
						_displayedNews[_currentLoadIndex].loadedSprite = _noInternetParallax;
					}//else
				}//try
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
					_displayedNews[_currentLoadIndex].loadedSprite = _noInternetParallax;
				}//catch
			}//if
			else
			{
				_displayedNews[_currentLoadIndex].loadedSprite = null;
			}//else
			_downloadDone = true;
		}//FinalizeImageDownload

		/// <summary>
		/// Raises _downloadDone first, but all the decoding below happens synchronously in this
		/// call, so the waiting coroutine only resumes after the picto is set.
		/// </summary>
		public void PictoDownloadCompleted(HttpStatusCode httpStatusCode)
		{
			_downloadDone = true;
			string imageName = Path.GetFileName(_displayedNews[_currentLoadIndex].pictoURL);
			string imagePath = Path.Combine(LauncherStatic.newsFolder, imageName);
			if (File.Exists(imagePath) == true)
			{
				Texture2D imageTexture = null;
				try
				{
					// Tries a 512x512 DXT5 texture first and falls back to a 2x2 ARGB32 texture if
					// that throws.
					imageTexture = new Texture2D(512, 512, TextureFormat.DXT5, false);
					imageTexture.LoadImage(File.ReadAllBytes(imagePath));
				}//try
				catch(Exception e)
                {
					UnityEngine.Debug.LogException(e);
					imageTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
					imageTexture.LoadImage(File.ReadAllBytes(imagePath));
				}//catch

				try
				{ 
					if (imageTexture != null)
					{						
						Sprite imageSprite = LauncherStatic.CreateSprite(imageTexture);
						_displayedNews[_currentLoadIndex].loadedPicto = imageSprite;
					}//if
				}//try
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}//catch
			}//if
			else
			{
				_displayedNews[_currentLoadIndex].loadedPicto = null;
			}//else
		}//PictoDownloadCompleted

		/// <summary>
		/// Wraps to 0 past slot 4 or past the array end. For example, with 3 stories and current 2,
		/// next is 3, which becomes 0. A null next slot also restarts at 0, and from -1 it goes to
		/// 0.
		/// </summary>
		private void OnClickNext()
		{
			int next = _currentNews + 1;
			if (next >= 5 || next >= _displayedNews.Length)
			{
				next = 0;
			}
			if(next >=0 && next < _displayedNews.Length)
			{
				if (_displayedNews[next] == null)
				{
					next = 0;
				}
			}
			UpdateDisplayedNews(next);
		}//OnClickNext

		/// <summary>
		/// Wraps from 0 to slot 4. If that slot is beyond the array or null, it takes the last
		/// filled slot instead. For example, with 3 stories, 0 goes to 4 and then to 2. An empty
		/// middle slot also jumps to the last filled slot.
		/// </summary>
		private void OnClickPrevious()
		{
			int previous = _currentNews - 1;
			if (previous < 0)
			{
				previous = 4;
			}
			if ((previous >= _displayedNews.Length) || (_displayedNews[previous] == null))
			{
				for (int i = _displayedNews.Length - 1; i >= 0; --i)
				{
					if (_displayedNews[i] != null)
					{
						previous = i;
						break;
					}
				}
			}
			UpdateDisplayedNews(previous);
		}//OnClickPrevious

		private void OnClickNewsDot(int index)
		{
			UpdateDisplayedNews(index);
		}//OnClickNewsDot

		private void OnClickMoreInfo()
		{
			// NewsData is a reference type, so the slash normalisation is stored back into the
			// story.
			NewsData data = _displayedNews[_currentNews];
			data.moreInformationURL = data.moreInformationURL.Replace('\\','/');
			if (data.useEmbeddedBrowserForMoreInformation == true)
			{
				UIWebBrowserInstance.instance.Open(title: data.title, uri: data.moreInformationURL);
			}//if
			else
			{
				// Outside the embedded browser, only absolute http or https URLs are opened with
				// the system handler; any other value does nothing.
				if (Uri.TryCreate(data.moreInformationURL, UriKind.Absolute, out Uri moreInformationUri) && (moreInformationUri.Scheme == Uri.UriSchemeHttp || moreInformationUri.Scheme == Uri.UriSchemeHttps))
				{
					Process.Start(data.moreInformationURL);
				}//if
			}//else
		}//OnClickMoreInfo

		/// <summary>
		/// _panelHidden still holds the previous state here, so SetActive(_panelHidden) hides the
		/// parts while the panel was shown and restores them while it was hidden. The panel height
		/// switches between 40 and 350, and the parent layout is rebuilt. While hidden, FixedUpdate
		/// stops auto-advancing.
		/// </summary>
		private void OnClickHidePanel()
		{
			_dotsParent.gameObject.SetActive(_panelHidden);
			_pictoImage.transform.parent.parent.gameObject.SetActive(_panelHidden);
			_next.transform.GetChild(0).gameObject.SetActive(_panelHidden);
			_next.interactable = _panelHidden;
			_previous.transform.GetChild(0).gameObject.SetActive(_panelHidden);
			_previous.interactable = _panelHidden;
			if (_panelHidden == false)
			{
				var button = (_showNewsButton.targetGraphic as Image);
				button.sprite = _showNewsSprite;
				button.color = new Color(1, 1, 1, 0.5f);
				GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(0, 40);
			}
			else
			{
				var button = (_showNewsButton.targetGraphic as Image);
				button.sprite = _hideNewsSprite;
				button.color = new Color(1,1,1,1);
				GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(0, 350);
			}
			_panelHidden = !_panelHidden;
			transform.parent.GetComponent<IUIManualLayout>().Rebuild();
		}

		private void InternetStateChanged()
		{
			RequestLoadNews();
		}

		/// <summary>
		/// Starts a load, or queues one if a load is already running; LoadNews reruns itself once
		/// at its end.
		/// </summary>
		private void RequestLoadNews()
		{
			if (_loadRunning == true)
			{
				_reloadRequested = true;
			}//if
			else
			{
				StartCoroutine(LoadNews());
			}//else
		}
		public void OnPointerEnter(PointerEventData eventData)
        {
			// Pauses auto-advance until the pointer exits.
			_entered = true;
			_parallax.Start(eventData);
			CheckNavigationButtonsVisibility(eventData);
		}//OnPointerEnter

		public void OnPointerMove(PointerEventData eventData)
		{
			_parallax.Update(eventData);
			CheckNavigationButtonsVisibility(eventData);
		}//OnPointerMove
		public void OnPointerExit(PointerEventData eventData)
		{
			_entered = false;
			CheckNavigationButtonsVisibility(eventData,true/*exit*/);
		}//OnPointerExit

		/// <summary>
		/// Converts the pointer to the panel's local space. The previous arrow slides in when local
		/// x is within half its width of 0; the next arrow slides in when x is at least the panel
		/// width minus half its width. For example, with width 1000 and a 100-wide arrow, it shows
		/// at x ≥ 950. Arrows slide back out when the cursor moves away or exits.
		/// </summary>
		private void CheckNavigationButtonsVisibility(PointerEventData eventData, bool exit = false)
        {
			Vector2 localCursor;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, eventData.position, eventData.enterEventCamera, out localCursor);
			if (_previousDisplayed == false)
            {
				if(localCursor.x <= (_previousButtonImage.sizeDelta.x / 2.0f))
                {
					// The running tween is killed first so that opposite moves never fight. The
					// displayed flag flips immediately, not when the tween ends.
					if(_previousSequence != null)
                    {
						_previousSequence.Kill();
					}//if
					_previousSequence = DOTween.Sequence();
					_previousSequence.Append(_previousButtonImage.DOAnchorPos(new Vector2(0, 0), 0.5f));
					_previousDisplayed = true;
					_previousSequence.OnComplete(() => { _previousSequence = null; });
				}//if
            }//if
			else if(localCursor.x > (_previousButtonImage.sizeDelta.x / 2.0f) || exit == true)
            {
                if (_previousSequence != null)
                {
					_previousSequence.Kill();
				}//if
				_previousSequence = DOTween.Sequence();
				_previousSequence.Append(_previousButtonImage.DOAnchorPos(new Vector2(-425, 0), 0.5f));				
				_previousDisplayed = false;
				_previousSequence.OnComplete(() => { _previousSequence = null; });
			}//else if

			if(_nextDisplayed == false)
            {
				float transformSize = (transform as RectTransform).sizeDelta.x;
				if (localCursor.x >= (transformSize - (_nextButtonImage.sizeDelta.x / 2.0f)))
				{
					if (_nextSequence != null)
					{
						_nextSequence.Kill();
					}//if
					_nextSequence = DOTween.Sequence();
					_nextSequence.Append(_nextButtonImage.DOAnchorPos(new Vector2(0, 0), 0.5f));
					_nextDisplayed = true;
					_nextSequence.OnComplete(() => { _nextSequence = null; });
				}//if
            }//if
            else
            {
				float transformSize = (transform as RectTransform).sizeDelta.x;
				if (localCursor.x < (transformSize - (_nextButtonImage.sizeDelta.x / 2.0f)) || exit == true)
                {
					if (_nextSequence != null)
					{
						_nextSequence.Kill();
					}//if
					_nextSequence = DOTween.Sequence();
					_nextSequence.Append(_nextButtonImage.DOAnchorPos(new Vector2(425, 0), 0.5f));
					_nextDisplayed = false;
					_nextSequence.OnComplete(() => { _nextSequence = null; });
				}//if
			}//else if
		}//CheckNavigationButtonsVisibility
	}//class LauncherNews
}//namespace ZALRAZO.Launcher.UI
