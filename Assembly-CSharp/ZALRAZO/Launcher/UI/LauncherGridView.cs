/*
 * Builds and relabels the six grid sections the launcher displays: installed, not installed and
 * upcoming apps, system videos, upcoming videos and documentation. The constructor instantiates
 * the same prefab once per section under a shared parent and wraps each copy in a UIGridView with
 * a title, a title icon from the sprite pool and an optional action button. RefreshGrids picks
 * titles for the target and reactivates every section. SetVisibility then lets each section set
 * its visibility from its children, so it has to run after RefreshGrids, whose SetActive(true)
 * calls would otherwise override it.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using UnityEngine;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherGridView
    {
        /// <summary>
        /// Each grid is assigned once in the constructor and never replaced afterwards.
        /// </summary>
        internal UIGridView installedAppGridView { get; private set; }
        internal UIGridView notInstalledAppGridView { get; private set; }
        internal UIGridView soonAppGridView { get; private set; }
        internal UIGridView systemVideosGridView { get; private set; }
        internal UIGridView soonSystemVideosGridView { get; private set; }
        internal UIGridView systemDocumentationsGridView { get; private set; }
        private Transform _gridViewParent;
        private GameObject _gridViewPrefab;

        /// <summary>
        /// onClickDownloadAllApps is wired only into the not-installed grid. The other five grids
        /// get no action.
        /// </summary>
        public LauncherGridView(Transform parent, GameObject gridViewPrefab, EmptyEvent onClickDownloadAllApps)
        {
            _gridViewParent = parent;
            _gridViewPrefab = gridViewPrefab;
            installedAppGridView = CreateNewGridView("installed", "Applications installées", null, null, null, Pool<Sprite>.Get("picto_app", typeof(SpritePool)));
            // This is the only call that passes an action, a label and a logo, so it is the only
            // grid whose action button is visible.
            notInstalledAppGridView = CreateNewGridView("notInstalled", "Applications non installées", onClickDownloadAllApps, "Télécharger toutes les applications disponibles", Pool<Sprite>.Get("downloadLogo", typeof(SpritePool)), Pool<Sprite>.Get("picto_app", typeof(SpritePool)));
            soonAppGridView = CreateNewGridView("soon", "Applications à venir", null, null, null, Pool<Sprite>.Get("picto_app", typeof(SpritePool)));
            systemVideosGridView = CreateNewGridView("systemVideo", "Vidéos du système", null, null, null, Pool<Sprite>.Get("picto_video", typeof(SpritePool)));
            soonSystemVideosGridView = CreateNewGridView("soonSystemVideo", "Vidéos à venir", null, null, null, Pool<Sprite>.Get("picto_video", typeof(SpritePool)));
            systemDocumentationsGridView = CreateNewGridView("systemDocumentations", "Documentations des systèmes", null, null, null, Pool<Sprite>.Get("picto_docs", typeof(SpritePool)));
        }

        /// <summary>
        /// Only Target.Resources gets the alternate tool wording. Any other target writes back the
        /// constructor's titles, so switching away from Resources restores them. The upcoming-video
        /// and documentation titles are never changed here.
        /// </summary>
        internal void RefreshGrids(Target target)
        {
            if (target == Target.Resources)
            {
                installedAppGridView.title.text = "Outils installés";
                notInstalledAppGridView.title.text = "Outils non installés";
                soonAppGridView.title.text = "Outils à venir";
                systemVideosGridView.title.text = "Vidéos";
            }
            else
            {
                installedAppGridView.title.text = "Applications installées";
                notInstalledAppGridView.title.text = "Applications non installées";
                soonAppGridView.title.text = "Applications à venir";
                systemVideosGridView.title.text = "Vidéos du système";
            }
            // All six grids are forced active here, which undoes any hiding done by an earlier
            // SetVisibility call.
            installedAppGridView.SetActive(true);
            notInstalledAppGridView.SetActive(true);
            soonAppGridView.SetActive(true);
            systemVideosGridView.SetActive(true);
            soonSystemVideosGridView.SetActive(true);
            systemDocumentationsGridView.SetActive(true);
        }

        /// <summary>
        /// Each grid decides its visibility from its own children, so the order of these calls does
        /// not affect the result.
        /// </summary>
        internal void SetVisibility()
        {
            installedAppGridView.SetVisibilityFromChilds();
            notInstalledAppGridView.SetVisibilityFromChilds();
            soonAppGridView.SetVisibilityFromChilds();
            systemDocumentationsGridView.SetVisibilityFromChilds();
            systemVideosGridView.SetVisibilityFromChilds();
            soonSystemVideosGridView.SetVisibilityFromChilds();
        }

        /// <summary>
        /// The tag both names the new GameObject and is passed to UIGridView. All optional
        /// arguments default to null, which means no button action, no label and no logos.
        /// </summary>
        private UIGridView CreateNewGridView(string tag, string title, EmptyEvent actionEvent = null, string buttonLabel = null, Sprite buttonLogo = null, Sprite titleLogoSprite = null)
        {
            GameObject newGridViewGo = GameObject.Instantiate(_gridViewPrefab);
            newGridViewGo.transform.SetParentResetLocals(_gridViewParent);
            newGridViewGo.name = tag;

            UIGridView gridView = new UIGridView(tag, newGridViewGo, buttonLogo, titleLogoSprite);
            gridView.title.text = title;
            // Example: the installed grid passes a null actionEvent, so its button is hidden and
            // gets no listener. Its label text is still set, to null.
            gridView.actionButton.gameObject.SetActive(actionEvent != null);
            gridView.actionButtonText.text = buttonLabel;
            if (actionEvent != null)
                gridView.actionButton.onClick.AddListener(() =>
                {
                    actionEvent.Invoke();
                });
            return gridView;
        }
    }
}
