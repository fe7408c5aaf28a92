namespace Weldefen.CoolendarCommonApi.Collections
{
    /// <summary>
    /// Provides an empty array.
    /// </summary>
    public static class EmptyArray<T>
    {
        /// <summary>
        /// Singleton empty array.
        /// </summary>
        public static readonly T[] Value = new T[0];
    }
}
