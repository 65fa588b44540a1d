/*
 * Runs a collaborative user's control panel: it shows frame statistics, enables the save and load
 * buttons in response to notify-manager messages, and forwards button actions to the user, the
 * exit popup and the save system. Init must be called first; until it has stored a
 * CollaborativeUser, Update does nothing. In a cave setup Update also narrows the user's camera to
 * one column of the screen each frame. It takes those settings from the active cave user or from
 * the loaded MultiFacer settings. Screenshots get numbered file names that skip files already on
 * disk.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Unity.XR.Cave;

namespace ZALRAZO.Unity.XR.UI
{
    public class UICollaborativeView : MonoBehaviour
    {

        [SerializeField]
        [Required]
        private Transform _statsTransform;
        /// <summary>
        /// Resolved in Init, and again in Update if it is still null.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _stats;

        public UIPicturingAnimation fxPicture;

        public UIController caveControllers;

        private CollaborativeUser collaborativeUser;

        /// <summary>
        /// Updated every frame with all statistics, whichever view is shown.
        /// </summary>
        private FramerateStatistics statistics = new FramerateStatistics();
        private StatisticView statisticView;

        public GameObject modal;

        [SerializeField]
        [Required]
        private Button _saveButton;

        [SerializeField]
        [Required]
        private Button _loadButton;

        /// <summary>
        /// Kept across calls, so each screenshot continues numbering after the last name used.
        /// </summary>
        private int screenshotCounter = 0;

        /// <summary>
        /// The argument is cast with as, so a user of any other type leaves collaborativeUser null,
        /// and Update then skips all of its work.
        /// </summary>
        public void Init(IUser collaborativeUser)
        {
            this.collaborativeUser = collaborativeUser as CollaborativeUser;
            this.fxPicture.gameObject.SetActive(false);

            this._stats = this._statsTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            // The click handler goes on the nearest Button at or above the stats transform and
            // cycles the statistics view.
            var button = this._statsTransform.GetComponentInParent<Button>();
            button.onClick.AddListener(() =>
            {
                this.SwitchStatisticView();
            });

            // Both buttons start disabled and become usable only when the matching save_system
            // enable message arrives.
            this._loadButton.interactable = false;
            this._saveButton.interactable = false;

            NotifyManager.instance.OnMessage += this.OnMessage;
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "save_system_disable_save") 
            {
                this._saveButton.interactable = false;
            }
            else if (message == "save_system_enable_save") 
            {
                this._saveButton.interactable = true;
            }
            else if (message == "save_system_disable_load") 
            {
                this._loadButton.interactable = false;
            }
            else if (message == "save_system_enable_load") 
            {
                this._loadButton.interactable = true;
            }
            else if (message == "activity_started") 
            {
                // Starting an activity disables loading but leaves saving unchanged.
                this._loadButton.interactable = false;
            }
        }

        private void OnEnable()
        {
            // Forwards enabling to the UIScreen on the same object, except while the prefab stage
            // is open.
            if (!EditorUtils.prefabStageActive)
                    this.GetComponent<global::ZALRAZO.Unity.UI.UIScreen>().OnEnable();
        }

        void Update ()
        {
            if (this.collaborativeUser != null && this.collaborativeUser.active)
            {
                if (this._stats == null)
                {
                    this._stats = this._statsTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                }

                this.statistics.Update(StatisticView.All, Time.unscaledTime, Time.unscaledDeltaTime, Time.timeSinceLevelLoad);

                // Single statistics use a fixed 14-point size. The combined view turns on
                // auto-size, and None clears the text without changing the sizing.
                switch (this.statisticView)
                {
                    case StatisticView.Time:
                        this._stats.text = this.statistics.elapsedTimeAsText;
                        this._stats.autoSize = false;
                        this._stats.fontSize = 14;
                        break;

                    case StatisticView.FPS:
                        this._stats.text = this.statistics.framerateAsColoredText;
                        this._stats.autoSize = false;
                        this._stats.fontSize = 14;
                        break;

                    case StatisticView.RenderingTime:
                        this._stats.text = this.statistics.renderingTimeAsText;
                        this._stats.autoSize = false;
                        this._stats.fontSize = 14;
                        break;

                    case StatisticView.All:
                        // The second line pads rendering time to at least 7 characters and the
                        // framerate to at least 8, right-aligned.
                        this._stats.text = $"{this.statistics.elapsedTimeAsText}\n{this.statistics.renderingTimeAsText,7} {this.statistics.framerateAsColoredText,8}";
                        this._stats.autoSize = true;
                        break;

                    case StatisticView.None:
                        this._stats.text = string.Empty;
                        break;
                }
                
                if (NotifyManager.isActiveUserAssigned)
                {
                    // In the editor, when the active user is a Rift user, the enabled
                    // collaborative camera gets depth 50.
                    if (NotifyManager.instance.activeUser.userType == UserType.RiftUser && Application.isEditor && this.collaborativeUser && this.collaborativeUser.mainCamera.enabled)
                    {
                        this.collaborativeUser.mainCamera.depth = 50;
                    }

                    if (XREnvironment.isCave)
                    {
                        this.caveControllers.gameObject.SetActive(true);

                        int numberOfColumns;
                        int numberOfRows;
                        int screenIndex;
                        int column;
                        bool isScreenIndexValid;
                        // Both sources give the same values, but the out parameters come in a
                        // different order in each call.
                        if (NotifyManager.instance.activeUser is CaveUser caveUser && caveUser.isActiveAndEnabled)
                        {
                            isScreenIndexValid = caveUser.GetCollaborativeScreenSettings(out screenIndex, out numberOfColumns, out numberOfRows, out column);
                        }
                        else
                        {
                            MultiFacer.CaveSettings multiFacerSettings;
                            MultiFacerType type;
                            MultiFacer.LoadType(out type, out multiFacerSettings);
                            MultiFacer.ExtractCollaborativeScreenSettings(multiFacerSettings, out isScreenIndexValid, out numberOfRows, out numberOfColumns, out screenIndex, out column);
                        }
                        if (this.collaborativeUser && this.collaborativeUser.mainCamera.enabled)
                        {
                            // The collaborative user's object stays active only when a valid
                            // screen index was found.
                            this.collaborativeUser.gameObject.SetActive(isScreenIndexValid);

                            var collab = this.collaborativeUser;
                            var cam = collab.mainCamera;
                            var viewportRect = cam.rect;
                            // Column is 1-based: with 3 columns and column 2, the viewport starts
                            // at x = 1/3 with width 1/3 and full height, and y keeps its previous
                            // value.
                            viewportRect.x = (column - 1) * (1f / numberOfColumns);
                            viewportRect.width = (1f / numberOfColumns);
                            viewportRect.height = 1f;
                            cam.rect = viewportRect;

                            if (Application.isEditor)
                            {
                                this.collaborativeUser.mainCamera.depth = 50;
                            }
                        }
                    }
                    else
                    {                       
                        this.caveControllers.gameObject.SetActive(false);
                    }
                }
            }
        }

         public void OnScreenshot()
        {
            this.screenshotCounter++;
            var RootName = "image";
            // The active user's session path is the output folder.
            var folder = NotifyManager.instance.activeUser.GetSessionPath(true);

            // D4 pads to four digits, so the first name is image_0001; past 9999 the number simply
            // gets longer.
            RootName = string.Format("{0}_{1:D4}", RootName, this.screenshotCounter);

            // If that file already exists, the counter keeps rising until a free name is found.
            if (System.IO.File.Exists(LongPathEx.Combine(folder, $"{RootName}.png")))
            {
                var available = false;
                do
                {
                    this.screenshotCounter ++;
                    RootName = string.Format("image_{0:D4}", this.screenshotCounter);

                    if (!System.IO.File.Exists(LongPathEx.Combine(folder, $"{RootName}.png")))
                    {
                        available = true;
                    }
                } while (!available);
            }

            this.collaborativeUser.Screenshot(folder, RootName);
            this.fxPicture.ScreenshotFX();
        }

        public void OnStartVideoPlaying()
        {}

        public void OnPauseVideoPlaying()
        {}

        public void OnStopVideoPlaying()
        {}

        public void DisableView()
        {
            // Turns the collaborative user off, and Update then does nothing until the user is
            // active again.
            this.collaborativeUser.active = false;
        }

        public void UserViewAsFPS()
        {
            // The view methods set the user's camera mode to user view, third-person view or free
            // movement.
            this.collaborativeUser.view = CollaborativeUser.ViewType.UserView;
        }

        public void UserViewAsTPS()
        {
            this.collaborativeUser.view = CollaborativeUser.ViewType.ThirdPersonView;
        }

        public void CollaborativeViewAsFPS()
        {
            this.collaborativeUser.view = CollaborativeUser.ViewType.FreeMovement;
        }

        public void CollaborativeViewAsCAO()
        {
            // this.collaborativeUser.view = CollaborativeUser.View.collaborativeCAO; the built CollaborativeUser has no CAO view (README)
        }

        public void CollaborativeViewAsTOP()
        {
            // this.collaborativeUser.view = CollaborativeUser.View.collaborativeTOP; the built CollaborativeUser has no TOP view (README)
        }

        /// <summary>
        /// Clicks cycle through FPS, rendering time, time, all and none, then back to FPS.
        /// </summary>
        private void SwitchStatisticView()
        {
            switch (this.statisticView)
            {
                case StatisticView.FPS: this.statisticView = StatisticView.RenderingTime; break;
                case StatisticView.RenderingTime: this.statisticView = StatisticView.Time; break;
                case StatisticView.Time: this.statisticView = StatisticView.All; break;
                case StatisticView.All: this.statisticView = StatisticView.None; break;
                case StatisticView.None: this.statisticView = StatisticView.FPS; break;
            }
        }

        public void OpenReplayFolder()
        {
            // Opens the session folder held by NotifyManager.
            ZALRAZO.Core.Utils.IO.PathEx.Open(NotifyManager.sessionPath);
        }

        public void Quit()
        {
            // Quit and Restart only open the exit popup with the matching type.
            ExitPopup.instance.Show(ExitPopup.PopupType.Exit);
        }

        public void Restart()
        {
            ExitPopup.instance.Show(ExitPopup.PopupType.Restart);
        }


        public void OnClickSave()
        {
            // Save and load clicks only broadcast a request through NotifyManager; another
            // listener shows the save or load UI.
            NotifyManager.SendMessage(this, "save_system_show_save_ui");
        }

        public void OnClickLoad()
        {
            NotifyManager.SendMessage(this, "save_system_show_load_ui");
        }

    }
}
