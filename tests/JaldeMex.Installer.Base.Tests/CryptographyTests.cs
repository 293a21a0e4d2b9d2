using JaldeMex.Installer.Cryptography;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
    {
    public class CryptographyTests
        {
        [Fact]
        public void Base32RoundTrip()
            {
            var bytes = new byte[] { 0, 1, 2, 250, 255, 17 };
            Assert.Equal(bytes, Base32.FromBase32String(Base32.ToBase32String(bytes)));
            }
        }
    }
