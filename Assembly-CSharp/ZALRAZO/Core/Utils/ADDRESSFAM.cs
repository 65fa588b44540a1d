/*
 * Names the two IP address families, IPv4 and IPv6.
 */
namespace ZALRAZO.Core.Utils
{
    public enum ADDRESSFAM
    {
        IPv4,
        IPv6
    }
}
