/*
 * Pins down how a typed server address becomes the ordered list of service addresses tried for a
 * service host, and how addresses are normalized for comparison.
 */
using Weldefen.Coolendar2Api.DataContracts;
using Xunit;

namespace Weldefen.Coolendar2Api.Tests
{
    public class DataContractsCanonicalAddressTests
    {
        [Fact]
        public void BareHostGivesTheDefaultPortsSecureOnesFirst()
        {
            // For a bare host, each scheme is tried with no port and then with its two default
            // ports, with the https addresses first and carrying the "/s" suffix. The third
            // argument null allows both schemes, true only https, and false only http.
            Assert.Equal(new[]
            {
                "https://srv/coolendar2/Core.svc/s",
                "https://srv:22901/coolendar2/Core.svc/s",
                "https://srv:22911/coolendar2/Core.svc/s",
                "http://srv/coolendar2/Core.svc",
                "http://srv:22900/coolendar2/Core.svc",
                "http://srv:22910/coolendar2/Core.svc",
            }, CanonicalAddressResolveMethod.Resolve("srv", KnownWcfServiceHost.Core, null));
            Assert.Equal(new[]
            {
                "https://srv/coolendar2/FileStorage.svc/s",
                "https://srv:22901/coolendar2/FileStorage.svc/s",
                "https://srv:22911/coolendar2/FileStorage.svc/s",
            }, CanonicalAddressResolveMethod.Resolve("srv", KnownWcfServiceHost.FileStorage, true));
            Assert.Equal(new[]
            {
                "http://srv/coolendar2/Core.svc",
                "http://srv:22900/coolendar2/Core.svc",
                "http://srv:22910/coolendar2/Core.svc",
            }, CanonicalAddressResolveMethod.Resolve("srv", KnownWcfServiceHost.Core, false));
        }

        [Fact]
        public void HostWithPortAndExplicitPathAreTakenAsGiven()
        {
            // A port given with the host replaces the default ports and leaves one address per
            // allowed scheme. A path after the host replaces the default application path.
            Assert.Equal(new[] { "https://srv:8080/coolendar2/Core.svc/s", "http://srv:8080/coolendar2/Core.svc" },
                CanonicalAddressResolveMethod.Resolve("srv:8080", KnownWcfServiceHost.Core, null));
            Assert.Equal(new[] { "http://srv:8080/coolendar2/Core.svc" },
                CanonicalAddressResolveMethod.Resolve("srv:8080", KnownWcfServiceHost.Core, false));
            Assert.Equal(new[] { "https://srv:8080/app/Core.svc/s" },
                CanonicalAddressResolveMethod.Resolve("srv:8080/app", KnownWcfServiceHost.Core, true));
            Assert.Equal(new[] { "http://srv/app/Core.svc" },
                CanonicalAddressResolveMethod.Resolve("srv/app", KnownWcfServiceHost.Core, false));
            // A blank address resolves to no addresses instead of throwing.
            Assert.Empty(CanonicalAddressResolveMethod.Resolve(" ", KnownWcfServiceHost.Core, null));
        }

        [Fact]
        public void NormalizedValueDropsBlanksSchemeTrailingSlashesAndCase()
        {
            // Normalizing trims, lower-cases, and drops the scheme and trailing slash, but keeps
            // the port and the path.
            Assert.Equal("srv.example.com:8080", CanonicalAddressResolveMethod.NormalizeValue("  HTTPS://Srv.Example.com:8080/ "));
            Assert.Equal("localhost:22900/coolendar2/core.svc", CanonicalAddressResolveMethod.NormalizeValue("http://localhost:22900/coolendar2/Core.svc"));
            Assert.Null(CanonicalAddressResolveMethod.NormalizeValue(null));
        }
    }
}
