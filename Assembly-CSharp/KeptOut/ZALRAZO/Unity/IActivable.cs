/*
 * Declares one readable and writable active flag for implementing objects.
 */
namespace ZALRAZO.Unity
{
    public interface IActivable
    {
        bool active
        { get; set; }
    }
}
