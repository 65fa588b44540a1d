using ZALRAZO.Unity.Attributes;
using System.Runtime.CompilerServices;

namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Enumeration for supported OS
    /// </summary>
    public enum Target { Unknown = -1, Classic, Cave, Rift, Vive, WMR, Resources, Quest, Android, Universal };
}
