/*
 * Declares how an option takes its value and a callback taking a key and a value.
 */
namespace Mono.Options
{
    public enum OptionValueType
    {
        None,
        Optional,
        Required,
    }

    public delegate void OptionAction<TKey, TValue>(TKey key, TValue value);
}
