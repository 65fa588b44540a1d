using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using Validator = ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// An avatar Cloth Achable.
    /// Needs to be placed on a mesh renderer composed of mesh (like a pair of sunglasses mesh)
    /// Will allow to listen to avatar material customization and method to update material if needed
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class AvatarClothPart : SimpleAsyncInitable
    {
        public enum Type
        {
            None,
            Hat,
            Eyewear,
            Mask,
            Earwear,
            Top,
            Bottom,
            Hands,
            Shoes,
            Custom,
            Any,
        }
        
        [SerializeField] private Gender _gender;
        [SerializeField] private Type _type;        
        [SerializeField] [Optional] private string _customAttribute;

        [SerializeField] private bool _hideAfterInit;
        
        
        public Gender gender => _gender;
        public Type type => _type;
        public string customAttribute => _customAttribute;
        public Renderer linkedRenderer { get; private set; }
        public override string asyncInitFamily => XRAsyncInitFamiliesData.GENERAL_AVATAR_CLOTHES;
        public void UpdateMaterial(Material material)
        {
            // Material changes are ignored until AsyncInit has cached the renderer and finished,
            // and after the renderer is destroyed. Assigning .material gives this renderer its own
            // material instance.
            if (asyncInitDone && !IGameObjectHelper.IsComponentDestroyed(linkedRenderer))
            {
                linkedRenderer.material = material;
            }
        }

        public override IEnumerator AsyncInit()
        {
            // USe wait for one frame to ensure the manager is correctly initialized
            yield return null;
            
            // Without a live manager the part is never registered, so it receives no customisation
            // for its lifetime.
            if (!IGameObjectHelper.IsDestroyed(AvatarClothPartManager.instance))
            {
                //Register a cloth part inside the manager
                AvatarClothPartManager.instance.RegisterClothPart(this);
            }

            linkedRenderer = GetComponent<Renderer>();
            
            // Hiding happens after registration, so a part that starts hidden is still known to
            // the manager.
            if (_hideAfterInit)
            {
                gameObject.SetActive(false);
            }

            // Set last, so UpdateMaterial only acts once linkedRenderer has been assigned.
            asyncInitDone = true;
        }


        public override void OnDestroy()
        {
            // Unregister before base teardown so the manager never keeps a reference to a
            // destroyed part.
            if (!IGameObjectHelper.IsDestroyed(AvatarClothPartManager.instance))
            {
                AvatarClothPartManager.instance.UnregisterClothPart(this);
            }

            base.OnDestroy();
        }
    }
}
