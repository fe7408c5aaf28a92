namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// The services of a Coolendar2 server; <see cref="KnownWcfServiceHostHelper" /> gives their
    /// file names.
    /// </summary>
    public enum KnownWcfServiceHost
    {
        Core = 0,
        FileStorage = 1
    }
}
