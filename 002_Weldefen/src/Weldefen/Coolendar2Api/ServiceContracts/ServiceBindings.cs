/*
 * Builds the BasicHttpBinding that both service ends use. It picks transport security when the
 * address scheme is https, and none otherwise. Message quotas are set as multiples of the 1 MiB
 * chunk size.
 */
using System;
using System.ServiceModel;

namespace Weldefen.Coolendar2Api.ServiceContracts
{
    /// <summary>
    /// The binding both sides use: BasicHttpBinding, transport security for https.
    /// </summary>
    public static class ServiceBindings
    {
        public const int ChunkSize = 1024 * 1024;

        public static BasicHttpBinding Create(Uri address)
        {
            var binding = new BasicHttpBinding(address.Scheme == Uri.UriSchemeHttps
                ? BasicHttpSecurityMode.Transport
                : BasicHttpSecurityMode.None);
            // With ChunkSize at 1048576, a message may be up to 4194304 bytes, a byte array up to
            // 2097152, and a string up to 4194304 characters.
            binding.MaxReceivedMessageSize = 4 * ChunkSize;
            binding.ReaderQuotas.MaxArrayLength = 2 * ChunkSize;
            binding.ReaderQuotas.MaxStringContentLength = 4 * ChunkSize;
            return binding;
        }
    }
}
