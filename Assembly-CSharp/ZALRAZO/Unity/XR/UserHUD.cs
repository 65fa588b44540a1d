/*
 * Singleton HUD root that owns a set of panels and drives them. Awake keeps the first live
 * instance and destroys the game object of any later one. AsyncInit copies the serialized panel
 * objects into the typed panels array and waits for each panel's Init in order. After that,
 * ReplayUpdate calls UpdateHUD on every panel each update, and GetHUDPanel looks panels up by
 * type.
 */
using System.Collections;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.AsyncInit;
using HelperIGameObject = ZALRAZO.Core.Unity.IGameObjectHelper;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Control d'ihm du casque VR
    /// Attacher le script à un objet racine contenant une CanvasGroup (ex:Left, Right)
    /// </summary>
    public class UserHUD : ReplayableBase
    {
        /// <summary>
        /// Every element must implement IUserHUDPanel, because AsyncInit copies these objects into
        /// the typed array.
        /// </summary>
        [SerializeField, Interface(typeof(IUserHUDPanel))] private Object[] _panels;

        public static UserHUD instance { get; private set; }
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_01;
        public IUserHUDPanel[] panels { get; private set; }

        public override void GenerateReplayId() => ApplyNewReplayId("_011_user-vr-canvas-HUD");

        public override void Awake()
        {
            if (HelperIGameObject.IsDestroyed(instance))
            {
                // The array is only sized here and stays empty until AsyncInit fills it.
                this.panels = new IUserHUDPanel[_panels.Length];
                instance = this;
                base.Awake();
            }
            else Destroy(this.gameObject);
        }

        public override void OnDestroy()
        {
            // Clears the static reference only when this object owns it, so a destroyed duplicate
            // leaves the live instance in place.
            if(instance == this) instance = null;

            base.OnDestroy();
        }

        public override IEnumerator AsyncInit()
        {
            _panels.CopyTo(this.panels, 0);
            for (int i = 0; i < this.panels.Length; i++) yield return this.panels[i].Init();

            // For a VR user, the HUD is moved under its great-grandparent transform; this needs at
            // least three ancestors.
            if(NotifyManager.isActiveUserAssigned && NotifyManager.instance.activeUser.userType == UserType.VR) transform.SetParent(transform.parent.parent.parent);
            yield return base.AsyncInit();
        }

        public override void ReplayUpdate()
        {
            // Before init finishes, the typed array still holds no panels, so updates are skipped.
            if(asyncInitDone)
            {
                for (int i = 0; i < _panels.Length; i++) this.panels[i].UpdateHUD();
            }
        }

        /// Recupère le model de panel en fonction de son type ex: GetHUDPanel<T>();
        public T GetHUDPanel<T>() where T : IUserHUDPanel
        {
            // Returns the first panel assignable to T. When none matches, or the array is not yet
            // created, panel stays null.
            IUserHUDPanel panel = null;
            if (this.panels != null)
            {
                for (int i = 0; i < this.panels.Length; i++)
                {
                    if (this.panels[i] is T) { panel = this.panels[i]; break; }
                }
            }

            return (T)System.Convert.ChangeType(panel, typeof(T));
        }
    }
}
