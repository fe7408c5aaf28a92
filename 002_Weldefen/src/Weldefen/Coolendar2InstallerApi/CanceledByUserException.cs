using System;

namespace Weldefen.Coolendar2InstallerApi
{
    /// <summary>
    /// Thrown by a wizard's work when the user confirmed a cancel request.
    /// </summary>
    public class CanceledByUserException : Exception
    {
    }
}
