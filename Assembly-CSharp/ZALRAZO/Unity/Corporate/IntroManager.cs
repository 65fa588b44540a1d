using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Unity.Utils;

namespace ZALRAZO.Unity.Corporate
{
    /// <summary>
    /// Manager for Intro
    /// </summary>
	public class IntroManager : MonoBehaviour
	{
        public Camera camera;
        public float loadDelay = 5.0f;
        public int loadSceneId = 1;
        public string loadScene;

        public bool testCave6Screen;
        public bool testCave5Screen;
        public bool testCave4Screen;

        private AsyncOperation _async = null;
        private Coroutine _loadCoroutine = null;

        private readonly int __CAVE_6_SCREENS_720P = 7680; // 6 screens
        private readonly int __CAVE_5_SCREENS_720P = 6400; // 5.78 screens
        private readonly int __CAVE_4_SCREENS_720P = 5120; // 4.63 screens

        /// <summary>
        /// Awake
        /// </summary>
        void Awake()
        {
            // Inspector values are reset here, so the test flags only take effect when set after
            // Awake.
            testCave6Screen = false;
            testCave5Screen = false;
            testCave4Screen = false;

            if (Screen.fullScreen)
            {
                int savedHeight = PlayerPrefs.GetInt("Screenmanager Resolution Height");
                int savedWidth = PlayerPrefs.GetInt("Screenmanager Resolution Width");
                Debug.LogFormat("Screenmanager (from registry) = {0}x{1}", savedWidth, savedHeight);
                Debug.LogFormat("Screen.currentResolution = {0}x{1}", Screen.currentResolution.width, Screen.currentResolution.height);
                Debug.LogFormat("Screen = {0}x{1}", Screen.width, Screen.height);
                List<string> screens = new List<string>();
                for (int i = 0; i < Screen.resolutions.Length; ++i)
                {
                    screens.Add(string.Format("Screen resolution at index {0} = {1}x{2}",
                            i, Screen.resolutions[i].width, Screen.resolutions[i].height));
                }
                Debug.Log(string.Join("\n  ", screens.ToArray()));

                // If there is only one resolution (on both CAVE and HeadWallView), 
                // we'll assume that is the maximum it can support, because
                // Unity for some reason is having a DX9 runtime error
                // when trying to go to full-screen on the CAVE Windows 10, but
                // getting DX11 resolutions downloaded from Unity. Anyway, no matter
                // what resolution we set be the end of the day we'll always get 
                // the desktop size so the conflict is purely academic at the moment.
                if (Screen.resolutions.Length == 1 &&
                     savedWidth > 0)

                {
                    // Only grows the resolution to the current desktop size; it never shrinks it.
                    if (savedWidth < Screen.currentResolution.width)
                    {
                        Screen.SetResolution(
                            Screen.currentResolution.width,
                            Screen.currentResolution.height,
                            Screen.fullScreen);
                    }
                }
            }
            // Assigns a copy of the skybox material so the exposure fade in Update changes only
            // this runtime instance, not the shared material asset.
            RenderSettings.skybox = new Material(RenderSettings.skybox);
        }

        /// <summary>
        /// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
        /// </summary>
        void Start()
        {
            Rect rect = camera.rect;
            // Widths are three 2560-pixel panes: 7680 is exactly three, 6400 is two and a half,
            // 5120 is two. The test flags can force a layout in any resolution.
            if (Screen.width == __CAVE_6_SCREENS_720P || testCave6Screen)
            {
                // Viewport starts one quarter in and covers half the width, so it stays centred on
                // the wall (1/4 + 1/2 + 1/4 = 1).
                rect.xMin = 0.25f;
                rect.width = 0.5f;
            }
            else if (Screen.width == __CAVE_5_SCREENS_720P || testCave5Screen)
            {
                // 0.2 + 0.6 leaves 0.2 on the right, keeping the view centred.
                rect.xMin = 0.2f;
                rect.width = 0.6f;
            }
            else if (Screen.width == __CAVE_4_SCREENS_720P || testCave4Screen)
            {
                // Only the width is reduced, so this view keeps its left edge at zero.
                rect.width = 0.75f;
            }
            camera.rect = rect;
        }

        /// <summary>
        /// Update is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        void Update()
        {
            float exp = RenderSettings.skybox.GetFloat("_Exposure");
            // Lerping toward zero by a fraction of the remaining value gives an easing fade: at 60
            // fps each frame removes about 0.8% of the current exposure, so it approaches but
            // never quite reaches zero.
            exp = Mathf.Lerp(exp, 0.0f, Time.deltaTime * 0.5f);
            RenderSettings.skybox.SetFloat("_Exposure", exp);

            // Starts the load once, on the first Update; the stored handle keeps later frames from
            // starting it again.
            if (_loadCoroutine == null)
            {
                _loadCoroutine = StartCoroutine(Load(loadDelay));
            }
        }

        /// <summary>
        /// Load Scene Coroutine
        /// </summary>
        IEnumerator Load(float timer = 0.0f)
        {
            bool cacheCleared = Misc.ClearUnityShaderCache();
            if (cacheCleared)
            {
                Debug.Log("Shader cache cleared");
            }
            else
            {
                Debug.Log("Shader cache does not exists");
            }
            yield return new WaitForSeconds(timer);

            Debug.LogFormat("Loading the scene {0}",
                string.IsNullOrEmpty(loadScene) ? (object)loadSceneId : loadScene);

            // A non-empty scene name takes priority over the build index.
            _async = string.IsNullOrEmpty(loadScene) ?
                SceneManager.LoadSceneAsync(loadSceneId) :
                SceneManager.LoadSceneAsync(loadScene);
            if (_async != null)
            {
                // Activation is held back so the scene loads in the background until SwitchScene
                // allows it.
                _async.allowSceneActivation = false;
                // Yielding a plain bool just resumes on the next frame; it does not wait for
                // loading to finish.
                yield return _async.isDone;
            }

            SwitchScene();
        }

        /// <summary>
        /// Switch Scene
        /// </summary>
        void SwitchScene()
        {
            if (_async != null)
            {
                Debug.Log("Activating scene");
                _async.allowSceneActivation = true;
            }
        }
	}
}
