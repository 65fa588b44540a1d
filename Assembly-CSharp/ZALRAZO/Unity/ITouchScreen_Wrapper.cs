/*
 * Declares touch-screen input on a game object: per-side down, pressed, up and position queries,
 * translation and rotation joystick axes with their pointer IDs, and a debug flag.
 */
using ZALRAZO.Core.Unity.Interfaces;
namespace ZALRAZO.Unity
{
    using UnityEngine;

    public interface ITouchScreen_Wrapper : IGameObject
    {
        bool isDebug { get; }

        int translationJoystickCurrentPointerID { get; }

        int rotationJoystickCurrentPointerID { get; }

        void Init();

        void UpdateTouchPositions();

        bool IsDown(int side);

        bool IsPressed(int side);

        bool IsUp(int side);

        Vector2 GetTouchPos(int side);

        float GetTranslationAxis(int axis);

        float GetRotationAxis(int axis);
    }
}
