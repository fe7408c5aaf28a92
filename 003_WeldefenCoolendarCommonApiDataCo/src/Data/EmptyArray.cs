namespace Weldefen.CoolendarCommonApi.DataContracts.Data
{
    /// <summary>
    /// Provides an empty array.
    /// </summary>
    internal static class EmptyArray<T>
    {
        /// <summary>
        /// Singleton empty array.
        /// </summary>
        public static readonly T[] Value = new T[0];
    }
}
