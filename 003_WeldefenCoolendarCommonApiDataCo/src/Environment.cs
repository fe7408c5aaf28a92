using System.Security.Cryptography;
using System.Text;

namespace Weldefen.CoolendarCommonApi
{
    /// <summary>
    /// Facts about the machine the client runs on.
    /// </summary>
    public static class Environment
    {
        /// <summary>
        /// Gets the anonymous identifier of this device and user: a hash of the machine and user
        /// names, the same on every call, that does not reveal either name.
        /// </summary>
        public static string GetIdentifier()
        {
            var source = global::System.Environment.MachineName + "\\" + global::System.Environment.UserName;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
