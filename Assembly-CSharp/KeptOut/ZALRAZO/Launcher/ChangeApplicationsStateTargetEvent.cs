using System.Runtime.CompilerServices;

namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Delegate for specify changing state of the target
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public delegate bool ChangeTargetEvent( Target target );
}
