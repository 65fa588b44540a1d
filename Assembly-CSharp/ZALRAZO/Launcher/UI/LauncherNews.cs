/*
 * Shows the launcher's news carousel. On async init it wires the buttons and events, then runs
 * LoadNews to get the news. LoadNews downloads a JSON manifest into a local file when the support
 * server is reachable, parses its "news" array newest first, and for each kept item either
 * downloads or reads from the news folder an image and a picto, turning them into sprites.
 * Downloads finish through callbacks that set the shared _downloadDone flag for the slot in
 * _currentLoadIndex, so the coroutine handles one file at a time. Dots, arrows and a FixedUpdate
 * timer all change the shown item through UpdateDisplayedNews, and pointer events slide the arrows
 * in and out and drive the parallax.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Odoo;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using DG.Tweening;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// The pointer handlers do two jobs: hovering pauses the automatic advance through _entered,
    /// and moving near an edge slides in the matching arrow.
    /// </summary>
    public class LauncherNews : SimpleAsyncInitable, IPointerEnterHandler, IPointerMoveHandler, IPointerExitHandler
    {
        /// <summary>
        /// Seconds between automatic switches in FixedUpdate. UpdateDisplayedNews also uses it as
        /// the width of the active dot.
        /// </summary>
        private const float __SWITCH_TIME = 20;

        public override string          asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_NEWS;
        

        [SerializeField, Required] private Image                   _pictoImage             = default;
        [SerializeField, Required] private TextMeshProUGUI          _title                  = default;
        [SerializeField, Required] private TextMeshProUGUI          _details                = default;
        [SerializeField, Required] private Button                   _moreButton             = default;
        [SerializeField, Required] private Button                   _next                   = default;            
        /// <summary>
        /// Progress text of the image download in flight; ImageDownloadProgress appends the
        /// percentage to it.
        /// </summary>
        private string                                              _lastImageLoadMessage   = string.Empty;
        /// <summary>
        /// First child of _next, which slides on and off screen. Set in AsyncInit.
        /// </summary>
        private RectTransform                                       _nextButtonImage        = default;
        /// <summary>
        /// Running DOTween slide of the next arrow. It is killed before a new one starts and
        /// cleared when it completes.
        /// </summary>
        private Sequence                                            _nextSequence           = default;
        /// <summary>
        /// Whether the next arrow is slid in or on its way in; CheckNavigationButtonsVisibility
        /// flips it as soon as a slide starts.
        /// </summary>
        private bool                                                _nextDisplayed          = default;
        [SerializeField, Required] private Button                   _previous               = default;
        private RectTransform                                       _previousButtonImage    = default;
        private Sequence                                            _previousSequence       = default;
        private bool                                                _previousDisplayed      = default;
        /// <summary>
        /// Slot of _displayedNews being shown. It starts at -1 so that the first
        /// UpdateDisplayedNews call, whatever its index, redraws.
        /// </summary>
        private int                                                 _currentNews            = -1;
        [SerializeField, Required] private Transform                _dotsParent             = default;
        [SerializeField, Required]private GameObject                _dotPrefab              = default;
        /// <summary>
        /// Items kept from the manifest, newest first. Slots whose JSON failed to read, and slots
        /// past the display cap, stay null.
        /// </summary>
        private NewsData[]                                          _displayedNews          = default;
        /// <summary>
        /// Dot buttons, one per filled slot, kept across reloads. Extra dots are hidden, not
        /// destroyed.
        /// </summary>
        private List<Button>                                        _newsDots               = default;
        /// <summary>
        /// Set by the download callbacks; LoadNews waits on it after each download it starts.
        /// </summary>
        private bool                            _downloadDone           = default;
        /// <summary>
        /// Slot that the current download or file read belongs to; the completion callbacks use it
        /// to find which NewsData to fill.
        /// </summary>
        private int                             _currentLoadIndex       = default;
        /// <summary>
        /// True while a LoadNews coroutine runs; RequestLoadNews checks it so two loads never run
        /// at once.
        /// </summary>
        private bool                            _loadingNews            = default;
        /// <summary>
        /// Set when a reload is asked for during a load; LoadNews starts one more load at its end.
        /// </summary>
        private bool                            _reloadNewsPending      = default;
        /// <summary>
        /// Time.fixedTime of the next automatic advance; a negative value means the timer is not
        /// armed yet.
        /// </summary>
        private float                           _nextEvent              = -1;
        /// <summary>
        /// Toggled by OnClickHidePanel; while true the automatic advance stops.
        /// </summary>
        private bool                            _panelHidden            = default;
        /// <summary>
        /// True while the pointer is over the panel; FixedUpdate holds the advance until it leaves.
        /// </summary>
        private bool                            _entered                = default;
        [SerializeField, Required] private Sprite   _noInternetSprite   = default;
        [SerializeField, Required] private Sprite   _noInternetParallax = default;

        [Space]

        [SerializeField, Required]  private Button                                                      _showNewsButton         = default;
        [SerializeField, Required]  private Sprite                                                      _showNewsSprite         = default;
        [SerializeField, Required]  private Sprite                                                      _hideNewsSprite         = default;
        [Header("Parallax")]
        [SerializeField]            private Parallax                                                    _parallax               = default;

        /// <summary>
        /// Wires listeners and the arrow graphics first, then waits for LoadNews to finish before
        /// it starts the parallax and subscribes to main-UI reloads. asyncInitDone, which gates the
        /// timer in FixedUpdate, only turns true once the first set of news is loaded.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            yield return null;

            _showNewsButton.onClick.AddListener(OnClickHidePanel);

            // Every change in connectivity asks for a reload through RequestLoadNews.
            LauncherStatic.OnInternetStateChanged += InternetStateChanged;

            // The arrow button's first child is the graphic that slides. Starting it at x = 425
            // puts it off to the right until the pointer nears that edge.
            _nextButtonImage = _next.transform.GetChild(0).transform as RectTransform;
            _nextButtonImage.anchoredPosition = new Vector2(425f, 0);

            _next.onClick.AddListener(OnClickNext) ;
            if (XREnvironment.isCave)
            {
                // On a cave display both arrow buttons get half their layout size.
                _next.GetComponent<IUIManualLayoutElement>().fixedSize      /= 2;
                _previous.GetComponent<IUIManualLayoutElement>().fixedSize  /= 2;
            }

            _previousButtonImage = _previous.transform.GetChild(0).transform as RectTransform;
            _previous.onClick.AddListener(OnClickPrevious);
            // Mirrors the next arrow: the graphic starts at x = -425, hidden off to the left.
            _previousButtonImage.anchoredPosition = new Vector2(-425f, 0);
            
            _moreButton.onClick.AddListener(OnClickMoreInfo);

            yield return LoadNews();

            _parallax.Init(transform as RectTransform);
            
            // Reloads from the main UI go through OnReload and wait behind any load that is
            // already running.
            LauncherRoot.instance.mainUI.OnReload += OnReload;

            asyncInitDone = true;
        }

        /// <summary>
        /// Automatic advance. Example: the timer is armed at fixedTime 3, so it fires at 23 and
        /// re-arms for 43. If the pointer is over the panel at 23, the switch waits until it leaves
        /// and then happens on the next fixed step. _nextEvent is not reset while the panel is
        /// hidden or focus is lost, so a time that has passed fires as soon as those conditions
        /// clear.
        /// </summary>
        private void FixedUpdate()
        {
            if (asyncInitDone && !AsyncInitializerManager.instance.needInit && !_panelHidden && !LauncherStatic.isFocusLost)
            {
                if (_nextEvent < 0)
                {
                    _nextEvent = Time.fixedTime + __SWITCH_TIME;
                }
                else
                if (Time.fixedTime >= _nextEvent && !_entered)
                {
                    OnClickNext();
                    _nextEvent = Time.fixedTime + __SWITCH_TIME;
                }
            }
        }

        /// <summary>
        /// Lays out now and again one frame later, so anything whose size changes during this frame
        /// is laid out again on the next.
        /// </summary>
        private void Rebuild()
        {
            GetComponent<IUIManualLayout>().Rebuild();
            StartCoroutine(RebuildAsync());
        }

        private IEnumerator RebuildAsync()
        {
            yield return null;
            GetComponent<IUIManualLayout>().Rebuild();
        }

        private void OnReload()
        {
            RequestLoadNews();
        }

        /// <summary>
        /// During a load this only sets a flag. However many requests arrive during one load, they
        /// lead to a single extra load started when it ends.
        /// </summary>
        private void RequestLoadNews()
        {
            if (_loadingNews)
            {
                _reloadNewsPending = true;
                return;
            }
            StartCoroutine(LoadNews());
        }

        /// <summary>
        /// Gets the manifest, fills _displayedNews and the dots, loads each item's image and picto,
        /// then shows the first filled slot. When the support server is reachable, files are
        /// downloaded one by one, each wait ended by a callback. Otherwise the files already cached
        /// in the news folder are decoded. If no usable manifest is found, fixed offline text and
        /// sprites are shown.
        /// </summary>
        private IEnumerator LoadNews()
        {
            _loadingNews = true;
            // Lets a frame pass before the loading texts and UI change.
            yield return null;

            if (XREnvironment.isCave)
            {
                // On a cave display the title sizes itself to fit.
                _title.enableAutoSizing = true;
            }

            _downloadDone = false;
            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                LauncherStatic.UpdateLoadingTexts($"Chargement des actualités : Téléchargement du manifeste");
                // JsonDownloadCompleted ends the wait whatever the HTTP status, so a failed
                // download falls through to whatever manifest is already on disk.
                Network.GetFileTask(new Network.URLData(LauncherPaths.newsJSON_URL), LauncherStatic.newsFile, JsonDownloadCompleted, JsonDownloadProgress);
                yield return new WaitUntil(() => _downloadDone);
            }
            else
            {
                // No download; the manifest cached on disk from an earlier run is read if it
                // exists.
                LauncherStatic.UpdateLoadingTexts($"Chargement des actualités : Lecture du manifeste");
            }
            
            // needMenage tracks whether a usable "news" array was obtained. A missing file, an
            // empty file, a missing key or a parse exception all clear it and lead to the offline
            // branch.
            bool    needMenage      = true;
            if (!File.Exists(LauncherStatic.newsFile))
            {
                needMenage = false;
            }

            string                  manifestContent                 = string.Empty;
            JSONNode                newsNode                        = null;
            if (needMenage) {
                try
                {
                    manifestContent     = File.ReadAllText(LauncherStatic.newsFile);
                    if (manifestContent.Length <= 0)
                    {
                        needMenage      = false;
                    }
                    else
                    {
                        // A manifest without a "news" array gives null here and counts as having
                        // no news.
                        newsNode        = JSONNode.Parse(manifestContent)["news"].AsArray;
                        needMenage      = newsNode != null;
                    }
                } catch (Exception ex)
                {
                    needMenage          = false;
                    UnityEngine.Debug.LogException(ex);
                }
            }

            if (needMenage)
            {
                _next.interactable          = true;
                _previous.interactable      = true;                
                // The manifest was parsed above, where a malformed one leads to the no-news branch.
                _displayedNews              = new NewsData[newsNode.count];
                // The first load creates the list. Later loads hide every existing dot, and each
                // is shown again only if its slot is filled.
                if (_newsDots == null)
                {
                    _newsDots       = new List<Button>(newsNode.count);
                }
                else
                {
                    for (int i = 0; i < _newsDots.Count; i++)
                    {
                        _newsDots[i].gameObject.SetActive(false);
                    }
                }

                // i walks the manifest from last to first while j counts slots, so slot 0 holds
                // the last entry. Example with 4 entries: j = 0 reads i = 3 and j = 3 reads i = 0.
                // Once j reaches NewsData.__MAX_DISPLAYED_NEWS, the remaining older entries are
                // skipped and their slots stay null.
                for (int i = newsNode.count - 1, j = 0; j < newsNode.count; j++, --i)
                {
                    if (j < NewsData.__MAX_DISPLAYED_NEWS)
                    {
                        JSONNode    newsJSONNode    = newsNode[i].AsObject;
                        NewsData    newsData        = null;
                        try
                        {
                            newsData            = NewsData.ReadFromJSON(newsJSONNode);                            
                            // URLs get forward slashes before they are used as download addresses
                            // and, through Path.GetFileName, as local file names.
                            newsData.imageURL   = newsData.imageURL.Replace('\\', '/');
                            newsData.pictoURL   = newsData.pictoURL.Replace('\\', '/');
                        } catch (Exception ex)
                        {
                            UnityEngine.Debug.LogException(ex);
                        }
                        
                        // When reading the entry threw, the slot stays null and gets no dot.
                        if (newsData != null)
                        {
                            // Dots are created only as needed, up to index j. Each new one is
                            // moved to childCount - 2, which keeps the parent's previous last
                            // child after it.
                            while (j >= _newsDots.Count)
                            {
                                GameObject      dot     = Instantiate(_dotPrefab, _dotsParent);
                                dot.transform.SetSiblingIndex(_dotsParent.childCount - 2);
                                _newsDots.Add(dot.GetComponent<Button>());
                                dot.SetActive(false);
                            }
                            _newsDots[j].gameObject.SetActive(true);

                            // Copies j so that each lambda keeps its own slot rather than the loop
                            // variable, which keeps changing.
                            int index = j;
                            _newsDots[j].onClick.AddListener(() => OnClickNewsDot(index));
                            // Sets the dot's hover text to the item's title.
                            _newsDots[j].GetComponent<UIAdvancedHighlightInformation>().text    = newsData.title;

                            _displayedNews[j]   = newsData;

                            // Online path: for the image and then the picto, probe the URL, start
                            // the download if it is reachable, and wait on _downloadDone.
                            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                            {
                                _lastImageLoadMessage   = $"Chargement des actualités : Téléchargement {j} / {newsNode.count}";
                                LauncherStatic.UpdateLoadingTexts(_lastImageLoadMessage);
                                _currentLoadIndex       = j;
                                _downloadDone           = false;
                                Network.URLData     ud  = new Network.URLData(newsData.imageURL);
                                // The probe runs only when the global internet state is up.
                                if (LauncherStatic.globalInternetState)
                                {
                                    Network.CheckForInternetConnectionTaskAsync(ud, false);
                                    yield return ud.WaitForValidation();
                                }
                                try
                                {
                                    if (ud.isReachable) {
                                        ud      = new Network.URLData(newsData.imageURL);
                                        // The local copy is named after the last segment of the
                                        // URL inside the news folder, so two items with the same
                                        // file name share one file.
                                        string  filePath        = PathEx.CombineAndNormalize(LauncherStatic.newsFolder, Path.GetFileName(newsData.imageURL));
                                        Network.GetFileTask(ud, filePath, ImageDownloadCompleted, ImageDownloadProgress);
                                    }
                                    else
                                    {
                                        // The host is unreachable, so the wait is ended here and
                                        // the slot's image sprite stays unset.
                                        _downloadDone   = true;
                                    }
                                } catch (Exception ex)
                                {
                                    _downloadDone       = true;
                                    UnityEngine.Debug.LogException(ex);
                                }
                            
                                // ImageDownloadCompleted sets the flag only after
                                // FinalizeImageDownload has decoded the file. The flag is then
                                // reset for the picto.
                                yield return new WaitUntil(() => _downloadDone);
                                _downloadDone           = false;
                                ud                      = new Network.URLData(newsData.pictoURL);
                                if (LauncherStatic.globalInternetState)
                                {
                                    Network.CheckForInternetConnectionTaskAsync(ud, false);
                                    yield return ud.WaitForValidation();
                                }
                                try
                                {
                                    if (ud.isReachable)
                                    {
                                        ud      = new Network.URLData(newsData.pictoURL);
                                        string  filePath        = PathEx.CombineAndNormalize(LauncherStatic.newsFolder, Path.GetFileName(newsData.pictoURL));
                                        // The picto download has no progress callback, so the
                                        // loading text keeps the image's last message.
                                        Network.GetFileTask(ud, filePath, PictoDownloadCompleted);
                                    }
                                    else 
                                    {
                                        _downloadDone   = true;
                                    }
                                } catch (Exception ex)
                                {
                                    _downloadDone       = true;
                                    UnityEngine.Debug.LogException(ex);
                                }
                                yield return new WaitUntil(() => _downloadDone);
                            }
                            else
                            {
                                // Offline path: the image and picto cached in the news folder are
                                // decoded, if present.
                                LauncherStatic.UpdateLoadingTexts($"Chargement des actualités : Chargement des images {j} / {newsNode.count}");
                                _currentLoadIndex       = j;
                                string fileName = Path.GetFileName(_displayedNews[_currentLoadIndex].imageURL);
                                string filePath = PathEx.CombineAndNormalize(LauncherStatic.newsFolder, fileName);
                                byte[]      fileData;
                                if (File.Exists(filePath))
                                {
                                    fileData                                             = File.ReadAllBytes(filePath);
                                    // LoadImage resizes the texture to the decoded image, so 4096
                                    // x 1024 only sets the starting size.
                                    Texture2D   imageTexture           = new Texture2D(4096, 1024, TextureFormat.RGB24, false)
                                    {
                                        name        = $"newsImage{j+1}"
                                    };
                                    // Reading, decoding and sprite creation are spread over
                                    // several frames by these yields.
                                    yield return null;
                                    try
                                    {
                                        imageTexture.LoadImage(fileData);
                                    }
                                    catch (Exception ex)
                                    {
                                        // If decoding throws, the slot gets no image sprite.
                                        imageTexture    = null;
                                        UnityEngine.Debug.LogException(ex);
                                    }
                                    if (imageTexture != null)
                                    {
                                        yield return null;
                                        Sprite      sprite      = LauncherStatic.CreateSprite(imageTexture);
                                        yield return null;
                                        _displayedNews[_currentLoadIndex].loadedSprite = sprite;
                                    }
                                }
                                else
                                {
                                    // With no cached file the slot has a null sprite, which
                                    // UpdateDisplayedNews passes to the parallax as is.
                                    _displayedNews[_currentLoadIndex].loadedSprite = null;
                                }

                                fileName        = Path.GetFileName(_displayedNews[_currentLoadIndex].pictoURL);
                                filePath        = PathEx.CombineAndNormalize(LauncherStatic.newsFolder, fileName);
                                if (File.Exists(filePath))
                                {
                                    fileData        = File.ReadAllBytes(filePath);
                                    // RGBA32 keeps the picto's alpha, unlike the RGB24 texture
                                    // used for the image.
                                    Texture2D   imageTexture = new Texture2D(512, 512, TextureFormat.RGBA32, false)
                                    {
                                        name        = $"newsPicto{j+1}"
                                    };
                                    yield return null;
                                    try
                                    {
                                        imageTexture.LoadImage(fileData);
                                    }
                                    catch (Exception ex)
                                    {
                                        imageTexture    = null;
                                        UnityEngine.Debug.LogException(ex);
                                    }
                                    if (imageTexture != null)
                                    {
                                        yield return null;
                                        Sprite      sprite          = LauncherStatic.CreateSprite(imageTexture);
                                        yield return null;
                                        _displayedNews[_currentLoadIndex].loadedPicto   = sprite;
                                    }
                                }
                                else
                                {
                                    _displayedNews[_currentLoadIndex].loadedPicto   = null;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With an empty array, firstNews below is -1, so nothing is shown from it.
                // UpdateDisplayedNews's length check also stops the timer and the arrows from
                // indexing into it.
                _displayedNews              = Array.Empty<NewsData>();
                _pictoImage.sprite          = _noInternetSprite;
                _next.interactable          = false;
                _previous.interactable      = false;
                _parallax.ChangeImage(_noInternetParallax);

                // The text depends on the global internet state: no connection at all, or a
                // connection through which the news could not be fetched.
                if (!LauncherStatic.globalInternetState)
                {
                    _title.text     = $"Pas de connexion internet / Restrictions réseau";
                    _details.text   = $"Afin d'avoir nos dernières actualités et mises à jour des applications, connectez l'appareil à internet et relancez e-space ZALRAZO. Vérifiez également que vous n'avez pas un pare feu sur votre réseau qui bloque les url suivantes \"{OdooLinks.GetUrlBase()}\" ou \"{ZALRAZOPaths.zalrazoServer}\". Assurez-vous que les paramètres de proxy dans les options de l'e-space ZALRAZO soient corrects";
                    _moreButton.gameObject.SetActive(false);
                }
                else
                {
                    _title.text     = $"Impossible de récupérer les news";
                    _details.text   = $"Il y a un problème pour récupérer les actualités. Afin d'avoir nos dernières actualités et mises à jour des applications, connectez l'appareil à internet et relancez e-space ZALRAZO. Vérifiez également que vous n'avez pas un pare feu sur votre réseau qui bloque les url suivantes \"{OdooLinks.GetUrlBase()}\" ou \"{ZALRAZOPaths.zalrazoServer}\". Assurez-vous que les paramètres de proxy dans les options de l'e-space ZALRAZO soient corrects";
                    _moreButton.gameObject.SetActive(false);
                }
            }

            // Lays out the new dots and text, now and again on the next frame.
            Rebuild();

            yield return null;

            // UpdateDisplayedNews skips the refresh when the index equals _currentNews. So after a
            // reload, the first filled slot is only redrawn if a different item was showing.
            int firstNews = Array.FindIndex(_displayedNews, news => news != null);
            if (firstNews >= 0)
            {
                UpdateDisplayedNews(firstNews);
            }

            // The flag is cleared before the pending load starts. The new coroutine sets it again
            // on its first line.
            _loadingNews = false;
            if (_reloadNewsPending)
            {
                _reloadNewsPending = false;
                StartCoroutine(LoadNews());
            }
        }

        /// <summary>
        /// value is a fraction from 0 to 1. Example: 0.4567 gives "45.67 %".
        /// </summary>
        private void JsonDownloadProgress(string applicationReference, float value, long BytesReceived, long TotalBytesToReceive)
        {
            LauncherStatic.UpdateLoadingTexts($"Chargement des actualités : Téléchargement du manifeste ({value * 100:0.##} %)");
        }

        private void ImageDownloadProgress(string applicationReference, float value, long BytesReceived, long TotalBytesToReceive)
        {
            LauncherStatic.UpdateLoadingTexts($"{_lastImageLoadMessage} ({value * 100:0.##} %)");
        }

        /// <summary>
        /// Shows slot newsID and highlights its dot. If the index is already shown, nothing is
        /// redrawn, but the layout is still rebuilt. An index at or past the array length only
        /// updates _currentNews.
        /// </summary>
        private void UpdateDisplayedNews(int newsID)
        {
            if (_currentNews != newsID)
            {
                _currentNews    = newsID;
                if (_currentNews < _displayedNews.Length)
                {
                    _title.text         = _displayedNews[_currentNews].title;
                    _details.text       = _displayedNews[_currentNews].details;
                    _parallax.ChangeImage(_displayedNews[_currentNews].loadedSprite);
                    // The picto is hidden when the slot has no picto sprite.
                    _pictoImage.gameObject.SetActive(_displayedNews[_currentNews].loadedPicto != null);
                    _pictoImage.sprite  = _displayedNews[_currentNews].loadedPicto;

                    if (XREnvironment.isCave)
                    {
                        // On a cave display the image is also pushed to the front overlay screen,
                        // when there is one.
                        OverlayCaveScreen cave = OverlayCaveScreen.GetOverlayCaveScreen(OverlayCaveScreen.Side.front);
                        if (cave != null)
                        {
                            cave.contentType            = OverlayCaveScreen.ContentType.news;
                            cave.SetImageSprite(_displayedNews[_currentNews].loadedSprite);
                        }
                    }

                    _moreButton.gameObject.SetActive(_displayedNews[_currentNews].displayMoreInformationButton);

                    (_newsDots[_currentNews].targetGraphic as Image).color = Color.white;
                    // The active dot turns white and is widened to __SWITCH_TIME (20); every other
                    // dot turns grey (179) with a width of 10.
                    _newsDots[_currentNews].targetGraphic.GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(__SWITCH_TIME, 0);
                    for (int i = 0; i < _newsDots.Count; i++)
                    {
                        if (_currentNews != i)
                        {
                            (_newsDots[i].targetGraphic as Image).color = new Color32(179, 179, 179, 255);
                            _newsDots[i].targetGraphic.GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(10, 0);
                        }
                    }
                }
            }

            Rebuild();
        }

        /// <summary>
        /// Any status, errors included, only ends the wait; LoadNews then uses the manifest file on
        /// disk.
        /// </summary>
        public void JsonDownloadCompleted(HttpStatusCode httpStatusCode)
        {
            _downloadDone       = true;
        }

        /// <summary>
        /// _downloadDone is set only when FinalizeImageDownload ends, so LoadNews also waits for
        /// the decoding.
        /// </summary>
        public void ImageDownloadCompleted(HttpStatusCode httpStatusCode)
        {
            StartCoroutine(FinalizeImageDownload());
        }

        /// <summary>
        /// Decodes the downloaded image for slot _currentLoadIndex. That index does not change
        /// meanwhile, because LoadNews waits on _downloadDone. A failed decode leaves the
        /// no-internet parallax sprite as a placeholder, and a missing file leaves null.
        /// </summary>
        private IEnumerator FinalizeImageDownload() {
            string imageFileName    = Path.GetFileName(_displayedNews[_currentLoadIndex].imageURL);
            string imageFilePath    = PathEx.CombineAndNormalize(LauncherStatic.newsFolder, imageFileName);

            if (File.Exists(imageFilePath))
            {
                Texture2D   imageTexture    = null;
                byte[]      fileData        = File.ReadAllBytes(imageFilePath);
                yield return null;
                try
                {
                    imageTexture                = new Texture2D(4096, 1024, TextureFormat.RGB24, false)
                    {
                        name        = $"newsImage{_currentLoadIndex+1}"
                    };
                    imageTexture.LoadImage(fileData);
                } catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                }

                yield return null;
                try
                {
                    if (imageTexture != null)
                    {
                        Sprite  sprite  = LauncherStatic.CreateSprite(imageTexture);
                        _displayedNews[_currentLoadIndex].loadedSprite = sprite;
                    } 
                    else
                    {
                        // imageTexture is still null only when creating the texture threw.
                        _displayedNews[_currentLoadIndex].loadedSprite = _noInternetParallax;
                    }
                } catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    _displayedNews[_currentLoadIndex].loadedSprite = _noInternetParallax;
                }
            }
            else
            {
                _displayedNews[_currentLoadIndex].loadedSprite = null;
            }
            _downloadDone   = true;
        }

        /// <summary>
        /// Decodes the downloaded picto for slot _currentLoadIndex inside the callback. If the
        /// first attempt throws, it tries again with a small ARGB32 texture that LoadImage resizes.
        /// </summary>
        public void PictoDownloadCompleted(HttpStatusCode httpStatusCode)
        {
            _downloadDone       = true;

            string imageFileName    = Path.GetFileName(_displayedNews[_currentLoadIndex].pictoURL);
            string imageFilePath    = PathEx.CombineAndNormalize(LauncherStatic.newsFolder, imageFileName);
            if (File.Exists(imageFilePath))
            {
                Texture2D   imageTexture;
                try
                {
                    imageTexture = new Texture2D(512, 512, TextureFormat.RGBA32, false)
                    {
                        name        = $"newsPicto{_currentLoadIndex+1}"
                    };
                    imageTexture.LoadImage(File.ReadAllBytes(imageFilePath));
                } catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                    // The retry is outside any try, so an exception here leaves this method.
                    imageTexture    = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                    imageTexture.LoadImage(File.ReadAllBytes(imageFilePath));
                }

                try
                {
                    if (imageTexture != null)
                    {
                        Sprite      sprite      = LauncherStatic.CreateSprite(imageTexture);
                        _displayedNews[_currentLoadIndex].loadedPicto   = sprite;
                    }
                } catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                }
            }
            else
            {
                _displayedNews[_currentLoadIndex].loadedPicto   = null;
            }
        }

        /// <summary>
        /// Steps forward, wrapping to 0 at the display cap or at the end of the array, and also
        /// when the next slot is empty. Example: with 3 slots at index 2, next is 3, which is past
        /// the array, so it goes to 0. From the initial -1 it goes to 0.
        /// </summary>
        private void OnClickNext()
        {
            int next          = _currentNews + 1;
            if (next >= NewsData.__MAX_DISPLAYED_NEWS || next >= _displayedNews.Length)
            {
                next = 0;
            }
            if (next >=0 && next < _displayedNews.Length)
            {
                if (_displayedNews[next] == null)
                {
                    next = 0;
                }
            }

            UpdateDisplayedNews(next);
        }

        /// <summary>
        /// Steps back. Below 0 it starts from 4. If that slot is past the array or empty, it takes
        /// the last filled slot. Example: with 3 slots at index 0, -1 becomes 4, which is past the
        /// array, so the scan picks 2.
        /// </summary>
        private void OnClickPrevious()
        {
            int previous          = _currentNews - 1;
            if (previous < 0)
            {
                previous = 4;
            }
            if (previous >= _displayedNews.Length || _displayedNews[previous] == null)
            {
                for (int i = _displayedNews.Length - 1; i >= 0; i--)
                {
                    if (_displayedNews[i] != null)
                    {
                        previous = i;
                        break;
                    }
                }
            }            

            UpdateDisplayedNews(previous);
        }

        private void OnClickNewsDot(int index)
        {
            UpdateDisplayedNews(index);
        }

        /// <summary>
        /// Opens the item's link only if it is an absolute http or https URI; anything else is
        /// logged as a warning and ignored. The backslash replacement is written back to the stored
        /// item.
        /// </summary>
        private void OnClickMoreInfo()
        {
            NewsData moreData = _displayedNews[_currentNews];
            moreData.moreInformationURL = moreData.moreInformationURL.Replace('\\', '/');
            if (!Uri.TryCreate(moreData.moreInformationURL, UriKind.Absolute, out Uri moreUri)
                || (moreUri.Scheme != Uri.UriSchemeHttp && moreUri.Scheme != Uri.UriSchemeHttps))
            {
                UnityEngine.Debug.LogWarning($"Lien d'actualité ignoré : {moreData.moreInformationURL}");
                return;
            }
            UnityEngine.Application.OpenURL(moreUri.AbsoluteUri);
        }

        /// <summary>
        /// Reads _panelHidden before flipping it. When the panel is shown, this hides the dots, the
        /// picto's grandparent, the arrow graphics and their input, sets the "show" sprite at half
        /// opacity and shrinks the panel to 40 high. When hidden, it reverses all of that at 350
        /// high. The parent is rebuilt because this panel's own height changed.
        /// </summary>
        private void OnClickHidePanel()
        {
            _dotsParent.gameObject.SetActive(_panelHidden);
            _pictoImage.transform.parent.parent.gameObject.SetActive(_panelHidden);
            _next.transform.GetChild(0).gameObject.SetActive(_panelHidden);
            _next.interactable  = _panelHidden;
            _previous.transform.GetChild(0).gameObject.SetActive(_panelHidden);
            _previous.interactable = _panelHidden;
            if (!_panelHidden)
            {
                Image       image       = _showNewsButton.targetGraphic as Image;
                image.sprite            = _showNewsSprite;
                image.color             = new Color(1, 1, 1, 0.5f);
                GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(0, 40);
            } else
            {
                Image       image       = _showNewsButton.targetGraphic as Image;
                image.sprite            = _hideNewsSprite;
                image.color             = new Color(1, 1, 1, 1f);
                GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(0, 350);
            }
            _panelHidden        = !_panelHidden;
            transform.parent.GetComponent<IUIManualLayout>().Rebuild();
        }

        private void InternetStateChanged()
        {
            RequestLoadNews();
        }

        /// <summary>
        /// Entering pauses the automatic advance in FixedUpdate.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            _entered            = true;
            CheckNavigationButtonsVisibility(eventData);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            // The parallax follows the pointer.
            _parallax.Update(eventData);
            CheckNavigationButtonsVisibility(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _entered            = false;
            // exit forces both arrows to slide back out, wherever the pointer is.
            CheckNavigationButtonsVisibility(eventData, true);
        }

        /// <summary>
        /// Converts the pointer to a local point in this panel. The previous arrow slides in at
        /// local x at or below half its width, and the next arrow at or above the panel width minus
        /// half its width. Example: with a 100-wide arrow and a 1200-wide panel, the thresholds are
        /// 50 and 1150. Crossing back past a threshold, or leaving, slides the arrow out again.
        /// </summary>
        private void CheckNavigationButtonsVisibility(PointerEventData eventData, bool exit = false)
        {
            Vector2     end;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, eventData.position, eventData.enterEventCamera, out end);
            if (!_previousDisplayed)
            {
                if (end.x <= _previousButtonImage.sizeDelta.x / 2)
                {
                    // Kill(false) stops the running slide without finishing it, so the new slide
                    // starts from wherever the graphic is now.
                    if (_previousSequence != null) { _previousSequence.Kill(false); }
                    _previousSequence = DOTween.Sequence();
                    _previousSequence.Append(_previousButtonImage.DOAnchorPos(new Vector2(0, 0), 0.5f));
                    _previousDisplayed      = true;
                    // Clears the field once the slide ends, so the next change has nothing to
                    // kill.
                    _previousSequence.OnComplete(() => { _previousSequence = null; });
                }
            } 
            else
            {
                if (end.x > _previousButtonImage.sizeDelta.x / 2 || exit)
                {
                    if (_previousSequence != null) { _previousSequence.Kill(false); }
                    _previousSequence = DOTween.Sequence();
                    _previousSequence.Append(_previousButtonImage.DOAnchorPos(new Vector2(-425, 0), 0.5f));
                    _previousDisplayed      = false;
                    _previousSequence.OnComplete(() => {_previousSequence = null; });
                }
            }            

            if (!_nextDisplayed)
            {
                // Uses sizeDelta.x as the panel width when placing the right-hand threshold.
                float   posX    = (transform as RectTransform).sizeDelta.x;
                if (end.x >= posX - (_nextButtonImage.sizeDelta.x / 2))
                {
                    if (_nextSequence != null) { _nextSequence.Kill(false); }
                    _nextSequence       = DOTween.Sequence();
                    _nextSequence.Append(_nextButtonImage.DOAnchorPos(new Vector2(0, 0), 0.5f));
                    _nextDisplayed      = true;
                    _nextSequence.OnComplete(() => { _nextSequence = null; });
                }
            }
            else
            {
                float   posX    = (transform as RectTransform).sizeDelta.x;
                if (end.x < posX - (_nextButtonImage.sizeDelta.x / 2) || exit)
                {
                    if (_nextSequence != null) { _nextSequence.Kill(false); }
                    _nextSequence       = DOTween.Sequence();
                    _nextSequence.Append(_nextButtonImage.DOAnchorPos(new Vector2(425, 0), 0.5f));
                    _nextDisplayed      = false;
                    _nextSequence.OnComplete(() => { _nextSequence = null; });
                }
            }            
        }
    }
}
