namespace ZALRAZO.Core.Unity
{
    public partial class AddressablesCollection
    {
        public partial class KeyedData
        {
            /// <summary>
            /// The loaded asset as T; null until loaded or when it is not a T.
            /// </summary>
            public T GetValue<T>() where T : UnityEngine.Object
            {
                return value as T;
            }
        }
    }
}
