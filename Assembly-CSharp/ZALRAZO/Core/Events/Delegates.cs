namespace ZALRAZO.Core.Events
{
    public static class Delegates
    {
        /// <summary>
        /// Takes nothing and returns a string; with several handlers only the last one's result is kept.
        /// </summary>
        public delegate string EmptyStringEvent();
    }
}
