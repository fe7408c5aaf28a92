/*
 * Builds candidate service URLs from a user-entered server address and normalizes addresses for
 * display and storage. Resolve chooses one of three URL shapes depending on whether the address
 * has a slash, a colon or neither. It lists the https candidates before the http ones, and each
 * ends in the relative path from KnownWcfServiceHostHelper, where the secure path carries "/s".
 * The optional isSecure flag then keeps one scheme's half. NormalizeValue works on its own, and
 * the only state is constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// Method for WcfService's SignIn to resolve canonical address
    /// </summary>
    public class CanonicalAddressResolveMethod
    {
        private static readonly string HttpsPrefix = Uri.UriSchemeHttps + Uri.SchemeDelimiter;
        private static readonly string HttpPrefix = Uri.UriSchemeHttp + Uri.SchemeDelimiter;
        private const int WinServiceHttpPort = 22900;
        private const int WinServiceHttpsPort = 22901;
        private const int WinServiceForCoolMessengerHttpPort = 22910;
        private const int WinServiceForCoolMessengerHttpsPort = 22911;
        /// <summary>
        /// A shared zero-length result for blank input, so that case allocates nothing.
        /// </summary>
        private static readonly string[] EmptyStringArray = new string[0];
        internal const string DefaultServicePath = "/coolendar2";

        /// <summary>
        /// The form in which an address is shown and kept: without surrounding blanks, a leading
        /// "http://" or "https://" and trailing slashes, in lower case. Null stays null.
        /// </summary>
        /// <param name="value">address</param>
        /// <returns>Normalized address</returns>
        public static string NormalizeValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            string normalizedValue = value.Trim().ToLowerInvariant();
            if (normalizedValue.StartsWith(HttpsPrefix))
            {
                normalizedValue = normalizedValue.Substring(HttpsPrefix.Length);
            }
            else if (normalizedValue.StartsWith(HttpPrefix))
            {
                normalizedValue = normalizedValue.Substring(HttpPrefix.Length);
            }

            // TrimEnd removes every trailing slash, so "host//" becomes "host".
            return normalizedValue.TrimEnd('/');
        }

        /// <summary>
        /// Resolving canonical address
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="serviceHost">Known WcfService Host</param>
        /// <param name="isSecure">Secured or not</param>
        /// <returns>Collection of canonical addresses</returns>
        public static IList<string> Resolve(string address, KnownWcfServiceHost serviceHost, bool? isSecure)
        {
            // If address is empty, return an empty collection
            if (string.IsNullOrWhiteSpace(address))
            {
                // Covers null, empty and whitespace-only addresses.
                return EmptyStringArray;
            }

            // ConvertToRelativePath throws ArgumentException for an unknown host value before any
            // URL is built.
            string securePath = KnownWcfServiceHostHelper.ConvertToRelativePath(serviceHost, true);
            string plainPath = KnownWcfServiceHostHelper.ConvertToRelativePath(serviceHost, false);

            string[] canonicalAddresses;

            // Explicit Host
            if (address.Contains('/'))
            {
                canonicalAddresses = new[]
                {
                    HttpsPrefix + address + "/" + securePath,
                    HttpPrefix + address + "/" + plainPath,
                };
            }
            // Host with port
            else if (address.Contains(':'))
            {
                // A colon without a slash is taken as host:port, so only "/coolendar2" is inserted
                // before the relative path.
                canonicalAddresses = new[]
                {
                    HttpsPrefix + address + DefaultServicePath + "/" + securePath,
                    HttpPrefix + address + DefaultServicePath + "/" + plainPath,
                };
            }
            // Host only
            else
            {
                // A bare host is tried on its default port first, then on the two fixed ports for
                // each scheme.
                canonicalAddresses = new[]
                {
                    HttpsPrefix + address + DefaultServicePath + "/" + securePath,
                    HttpsPrefix + address + ":" + WinServiceHttpsPort + DefaultServicePath + "/" + securePath,
                    HttpsPrefix + address + ":" + WinServiceForCoolMessengerHttpsPort + DefaultServicePath + "/" + securePath,
                    HttpPrefix + address + DefaultServicePath + "/" + plainPath,
                    HttpPrefix + address + ":" + WinServiceHttpPort + DefaultServicePath + "/" + plainPath,
                    HttpPrefix + address + ":" + WinServiceForCoolMessengerHttpPort + DefaultServicePath + "/" + plainPath,
                };
            }

            // With no preference, every candidate is returned, https ones first.
            if (!isSecure.HasValue)
            {
                return canonicalAddresses;
            }

            // Each array puts its https entries in the first half and its http entries in the
            // second, so halving splits by scheme: six entries give three and three, two give one
            // and one.
            return isSecure.Value
                ? canonicalAddresses.Take(canonicalAddresses.Length / 2).ToArray()
                : canonicalAddresses.Skip(canonicalAddresses.Length / 2).ToArray();
        }
    }
}
