/*
 * Declares the PointerEvent enum and a pointer target contract with destroy, pointer and interact
 * callbacks.
 */
using UnityEngine;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Events;

namespace ZALRAZO.Unity.XR
{
    public enum PointerEvent
    {
        Enter,
        Stay,
        Exit,
        /// <summary>
        /// Each alias shares its value with Enter, Stay or Exit. A switch therefore cannot list
        /// both an alias and its original as case labels, because they are duplicates.
        /// </summary>
        POINTER_EXIT = Exit,
        POINTER_ENTER = Enter,
        POINTER_STAY = Stay,
        PointerExit = Exit,
        PointerEnter = Enter,
    }

    public interface IUserTarget : IGameObject, IActivable
    {
        void OnDestroy();

        bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null);

        bool OnInteract(IUserDevice userDevice);
    }
}
