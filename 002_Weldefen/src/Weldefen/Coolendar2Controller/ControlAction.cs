namespace Weldefen.Coolendar2Controller
{
    /// <summary>
    /// Action carried out on the running Coolendar2.exe, one per operation of its controller service
    /// </summary>
    public enum ControlAction
    {
        /// <summary>
        /// Activates the window given by <see cref="ControlTarget"/>
        /// </summary>
        Activate,

        /// <summary>
        /// Signs in with the given address, id and password
        /// </summary>
        SignIn,

        /// <summary>
        /// Signs out
        /// </summary>
        SignOut,

        /// <summary>
        /// Reads the controller metadata (the signed-in user)
        /// </summary>
        GetMetadata,
    }
}
