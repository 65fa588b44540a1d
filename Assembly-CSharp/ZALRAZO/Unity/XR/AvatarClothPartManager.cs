/*
 * Keeps one scene-wide registry of avatar cloth parts and filters them by gender and type. The
 * instance getter builds a host object when none is alive. Awake claims the static slot or
 * destroys a duplicate, and OnDestroy frees the slot. Parts register and unregister themselves,
 * and each query copies its matches into a new list.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity;
namespace ZALRAZO.Unity.XR
{
    public class AvatarClothPartManager : CoreMonoBehaviour
    {
        
        private static AvatarClothPartManager _instance;
        public static AvatarClothPartManager instance
        {
            get
            {
                if (IGameObjectHelper.IsDestroyed(_instance))
                {
                    // Creating the object with the component runs its Awake at once, which fills
                    // _instance, so the return below gets the new manager.
                    DynamicParent.SetParent(new GameObject("__DYNAMIC_AvatarClothManager",typeof(AvatarClothPartManager)).transform, "");
                }

                return _instance;
            }
        }
        
        public void Awake()
        {
            if (IGameObjectHelper.IsDestroyed(_instance))
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        
        public void OnDestroy()
        {
            // Only the owner clears the slot, so a destroyed duplicate leaves the live manager
            // registered.
            if (_instance == this)
            {
                _instance = null;
            }
        }
        
        public void RegisterClothPart(AvatarClothPart clothPart)
        {
            // Nothing stops the same part being added twice, and each Remove drops only one of its
            // entries.
            _avatarClothParts.Add(clothPart);
        }
        
        public void UnregisterClothPart(AvatarClothPart clothPart)
        {
            _avatarClothParts.Remove(clothPart);
        }
        
        public List<AvatarClothPart> GetAvatarClothPartsOfType(Gender gender, AvatarClothPart.Type clothType, string customAttribute = null)
        {

            // The capacity covers every registered part, so the list never grows while filling.
            List<AvatarClothPart> clothParts = new List<AvatarClothPart>(_avatarClothParts.Count);
            // Any takes every part of the gender, whatever its type.
            for (int i = 0; i < _avatarClothParts.Count; i++)
            {
                if (_avatarClothParts[i].gender == gender)
                {
                    if (clothType != AvatarClothPart.Type.Custom)
                    {
                        if (clothType == AvatarClothPart.Type.Any || _avatarClothParts[i].type == clothType)
                        {
                            clothParts.Add(_avatarClothParts[i]);
                        }
                    }
                    else
                    {
                        // The attribute must match exactly, so the default null picks only Custom
                        // parts whose attribute is null.
                        if(_avatarClothParts[i].type == AvatarClothPart.Type.Custom && _avatarClothParts[i].customAttribute == customAttribute)
                        {
                            clothParts.Add(_avatarClothParts[i]);
                        }
                    }

                }
            }

            return clothParts;
        }
        
        private readonly List<AvatarClothPart> _avatarClothParts = new List<AvatarClothPart>(10);
    }
}
