/*
 * Declares a lockable input pair with left and right controllers and a lookup by side.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Events;

namespace ZALRAZO.Unity.XR
{
    public interface IUserInput
    {
        bool locked { get; set; }

        IControllerInput left { get; }
        IControllerInput right { get; }

        IControllerInput Get(Side side);
    }
}
