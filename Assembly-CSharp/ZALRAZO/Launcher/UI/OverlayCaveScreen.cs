/*
 * Drives one overlay per cave display. Each overlay shows only the child object whose name matches
 * its content type. Init registers an overlay in the static instances list and sizes and positions
 * it by its ID within the screen width. SetImageSprite and UpdateZALRAZOLogo change the displayed
 * image, and a null sprite turns the overlay's content off.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.Cave;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.Launcher.UI
{
    public class OverlayCaveScreen : MonoBehaviour
    {
        #region Enumerations

        /// <summary>
        /// Child object names must equal these enum names exactly, because matching uses ToString.
        /// </summary>
        public enum ContentType
        {
            none,
            zalrazoLogo,
            image,
            news,
            target,
            espaceZALRAZOLogo
        }

        /// <summary>
        /// IDs are compared with these values cast to int, so collab is 0 and cap is 5.
        /// </summary>
        public enum Side
        {
            collab,
            left,
            front,
            right,
            down,
            cap
        }

        #endregion Enumerations

        #region Fields

        /// <summary>
        /// Filled only by Init; LauncherRootCave replaces the list before building new screens.
        /// </summary>
        public static List<OverlayCaveScreen> instances = new(6);

        [SerializeField]
        private int _id;

        [SerializeField]
        private ContentType _contentType;

        #endregion Fields

        #region Methods

        public static OverlayCaveScreen GetOverlayCaveScreen(Side side)
        {
            // Returns null when no registered screen has that side's ID.
            return instances.FirstOrDefault(x => x.ID == (int)side);
        }

        /// <summary>
        /// This is async void, so exceptions from loading the logo are not observed by callers.
        /// Only screens showing zalrazoLogo get the partner sprite.
        /// </summary>
        public static async void UpdateZALRAZOLogo()
        {
            await PartnershipManager.LoadCurrentPartnerLogo();

            // When no partner sprite is loaded, only an error is logged and the screens are left
            // unchanged.
            if (PartnershipManager.loadedPartnerSprite != null)
            {
                if (PartnershipManager.loadedPartnerSprite != null)
                {
                    for (int i = 0; i < instances.Count; i++)
                    {
                        if (instances[i].contentType == ContentType.zalrazoLogo)
                        {
                            instances[i].SetImageSprite(PartnershipManager.loadedPartnerSprite);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Unable to load the partner logo");
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
        }

        public ContentType contentType
        {
            get
            {
                return _contentType;
            }
            set
            {
                // Setting the type immediately updates which child is visible.
                _contentType = value;

                UpdateType();
            }
        }

        public void SetActive(bool state)
        {
            this.gameObject.SetActive(state);
        }

        /// <summary>
        /// The child named after the type is shown only if its Image has a sprite, or always if it
        /// has no Image; every other child is hidden.
        /// </summary>
        private void UpdateType()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);

                if (child.name == contentType.ToString())
                {
                    Image childImage = child.GetComponentInChildren<Image>();

                    if (childImage != null)
                    {
                        child.gameObject.SetActive(childImage.sprite != null);
                    }
                    else
                    {
                        child.gameObject.SetActive(true);
                    }
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Configure the cave overlay screen.
        /// </summary>
        /// <param name="caveSettings">Cave settings.</param>
        public void Init(MultiFacer.CaveSettings caveSettings)
        {
            if (instances.Contains(this) == false)
            {
                instances.Add(this);
            }

            // For example, a width of 5760 with 3 displays gives 1920, and the screen with ID 2 is
            // centred at 2 × 1920 + 960 = 4800.
            float width = Screen.currentResolution.width / caveSettings.displayCount;

            RectTransform rectTransform = transform as RectTransform;
            rectTransform.anchoredPosition = new Vector2(ID * width + width / 2f, 0);

            switch (ID)
            {
                case (int)Side.front:
                case (int)Side.cap:
                case (int)Side.down:
                    {
                        // Front, cap and down are made about 1.19 times wider, so 1920 becomes
                        // about 2286, and being centred they extend past both neighbours.
                        rectTransform.sizeDelta = new Vector2(width * 1.19047619f, Screen.currentResolution.height);
                    }
                    break;

                default:
                    rectTransform.sizeDelta = new Vector2(width, Screen.currentResolution.height);
                    break;
            }

            switch (contentType)
            {
                case ContentType.target:
                    // Target screens take the pooled "CaveTarget" sprite; if that sprite is null,
                    // SetImageSprite switches the screen to none.
                    SetImageSprite(Core.Unity.Pool<Sprite>.Get("CaveTarget", typeof(SpritePool)));
                    break;

                default:
                    break;
            }

            UpdateType();
        }

        public void SetImageSprite(Sprite sprite)
        {
            // A null sprite switches the content type to none through the setter, which also
            // refreshes the visible child.
            if (sprite == null)
            {
                contentType = ContentType.none;

                return;
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);

                if (child.name == contentType.ToString())
                {
                    // The Image on the child itself is used first, falling back to a descendant.
                    // Only the first matching child that has an Image is updated, and nothing
                    // changes if no such child is found.
                    Image childImage = child.GetComponent<Image>();

                    if (childImage == null)
                    {
                        childImage = child.GetComponentInChildren<Image>();
                    }

                    if (childImage != null)
                    {
                        childImage.sprite = sprite;

                        UpdateType();

                        return;
                    }
                }
            }
        }

        #endregion Methods
    }
}
