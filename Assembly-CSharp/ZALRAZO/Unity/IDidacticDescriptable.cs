/*
 * Contract for objects that print a description, plus a shared JSON key constant.
 */
namespace ZALRAZO.Unity
{
    public interface IDidacticDescriptable
    {
        public const string VALUE_JSON_NAME = "value";

        string PrintDescription();
    }
} 
