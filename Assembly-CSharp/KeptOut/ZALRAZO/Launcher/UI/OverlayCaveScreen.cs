/*
 * Places and fills one overlay panel per display of a multi-screen cave layout. Each panel adds
 * itself to a shared static list in Init, which also sizes and positions it by its ID as a slice
 * of the screen width. The static side lookup and the partner-logo refresh both walk that list. A
 * panel shows only the children named after its current content type, and only when that child's
 * image has a sprite. SetImageSprite writes into the child matching the current type, so the type
 * must be set before the sprite.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.License;
using ZALRAZO.Unity.XR.Stereo.MultiFacer;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;

namespace ZALRAZO.Launcher.UI
{
    public class OverlayCaveScreen : MonoBehaviour
    {
        /// <summary>
        /// Shared by all panels. Entries are added only in Init, and a panel is never added twice.
        /// </summary>
        public static List<OverlayCaveScreen> instances = new List<OverlayCaveScreen>(6);
        
        [SerializeField] private int _id;
        [SerializeField] private ContentType _contentType;
        
        public int ID => _id;
        
        public ContentType contentType
        {
            get =>_contentType;
            set
            {
                _contentType = value;
                UpdateType();
            }
        }

        /// <summary>
        /// Matches the panel whose ID equals the enum's ordinal, so Side.front finds ID 2. Returns
        /// null if no registered panel has that ID.
        /// </summary>
        public static OverlayCaveScreen GetOverlayCaveScreen(Side side)
        {
            return instances.FirstOrDefault(x => x.ID == (int)side);
        }

        /// <summary>
        /// Being async void, callers cannot await it. After the await, the loaded sprite goes to
        /// each registered panel whose type is zalrazoLogo.
        /// </summary>
        public static async void UpdateZALRAZOLogo()
        {
            await PartnershipManager.LoadCurrentPartnerLogo();

            if (PartnershipManager.loadedPartnerSprite != null)
            {
                if (PartnershipManager.loadedPartnerSprite != null)
                {                
                    for (int x = 0; x < instances.Count; x++)
                    {
                        if (instances[x].contentType == ContentType.zalrazoLogo)
                        {
                            instances[x].SetImageSprite(PartnershipManager.loadedPartnerSprite);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Unable to load the partner logo");
            }
        }

        public void SetActive(bool state)
        {
            gameObject.SetActive(state);
        }

        /// <summary>
        /// A matching child with an Image but no sprite is hidden. A matching child with no Image
        /// at all is shown. Every other child is hidden.
        /// </summary>
        private void UpdateType()
        {
            for (int iChild = 0; iChild < transform.childCount; iChild++)
            {
                Transform child = transform.GetChild(iChild);
                if (child.name == contentType.ToString())
                {
                    Image img = child.GetComponentInChildren<Image>();
                    if (img != null)
                    {
                        child.gameObject.SetActive(img.sprite != null);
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

        public void Init(CaveSettings caveSettings)
        {
            if (!instances.Contains(this))
            {
                instances.Add(this);
            }
            
            // Each display gets an equal integer share of the width, so 5760 across 3 displays
            // gives 1920. A displayCount of zero throws.
            int width = Screen.currentResolution.width / caveSettings.displayCount;

            RectTransform rt = transform as RectTransform;
            
            // Centres the panel on its slice: ID 2 with a width of 1920 gives x = 3840 + 960 =
            // 4800.
            rt.anchoredPosition = new Vector2(ID * width + width/2.0f, 0);

            // The panels whose IDs are the front, down and cap Side ordinals get the widened size.
            // All others keep the plain slice width.
            if (ID == 2 || ID == 5 || ID == 4) // front OR cap OR down
            {
                rt.sizeDelta = new Vector2(width * 1.19047619f, Screen.currentResolution.height);
            }
            else
            {
                rt.sizeDelta = new Vector2(width, Screen.currentResolution.height);
            }
            
            // Only the target type gets a sprite here, taken from the sprite pool under the
            // "CaveTarget" key.
            switch (contentType)
            {
                case ContentType.target:
                    SetImageSprite(ZALRAZO.Unity.Pool<Sprite>.Get("CaveTarget", typeof(SpritePool)));
                    break;
            }

            // Refreshes visibility even when no sprite was set above.
            UpdateType();
        }
        
        public void SetImageSprite(Sprite sprite)
        {
            // A null sprite switches the type to none. Through the property setter, this hides
            // every child not named "none".
            if (sprite == null)
            {
                contentType = ContentType.none;
                return;
            }
            
            for (int iChild = 0; iChild < transform.childCount; iChild++)
            {
                Transform child = transform.GetChild(iChild);
                if (child.name == contentType.ToString())
                {
                    // Checks for an Image on the matching child itself first, then in its
                    // descendants. Only the first matching child that has an Image is updated.
                    Image img = child.GetComponent<Image>();
                    if (img == null)
                    {
                        img = child.GetComponentInChildren<Image>();
                    }

                    if (img != null)
                    {
                        img.sprite = sprite;
                        UpdateType();
                        return;
                    }
                }
            }
        }
        
        public enum ContentType
        {
            none,
            zalrazoLogo,
            image,
            news,
            target,
            espaceZALRAZOLogo
        }
        
        public enum Side
        {
            collab,
            left,
            front,
            right,
            down,
            cap
        }
    }
}
