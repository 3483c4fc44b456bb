/*
 * Round-trip tests for SelbetraCryptography. A DSA signature made with a fresh key pair must
 * verify only for the signed text, and Rijndael decryption must give back the encrypted text,
 * including the empty string.
 */
using System.Security.Cryptography;
using Selbetra.Webterminal.Updateservice.Manager;
using Xunit;

namespace Selbetra.Webterminal.Updateservice.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void DsaSignatureVerifiesOnlyForTheSignedText()
        {
            string privateKey, publicKey;
            using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
            {
                privateKey = dsa.ToXmlString(true);
                publicKey = dsa.ToXmlString(false);
            }

            // The text contains non-ASCII characters (–, ö, ß), so the signing and verification
            // steps must encode them the same way.
            string signature = SelbetraCryptography.DsaSign("Kunde 4711 – Größe", privateKey);

            Assert.True(SelbetraCryptography.DsaVerify("Kunde 4711 – Größe", publicKey, signature));
            // Changing one digit (4711 to 4712) must make verification fail against the same
            // signature.
            Assert.False(SelbetraCryptography.DsaVerify("Kunde 4712 – Größe", publicKey, signature));
        }

        [Fact]
        public void RijndaelDecryptReturnsTheEncryptedText()
        {
            // RijndaelEncrypt returns the key and IV it used through out parameters, and
            // decryption needs both of them.
            string cipher = SelbetraCryptography.RijndaelEncrypt("Prüfung der Schlüssel: äöüß", out byte[] key, out byte[] iv);

            Assert.Equal("Prüfung der Schlüssel: äöüß", SelbetraCryptography.RijndaelDecrypt(cipher, key, iv));
            // The key and iv variables are overwritten by this second encryption, and empty input
            // must decrypt back to an empty string rather than null.
            Assert.Equal("", SelbetraCryptography.RijndaelDecrypt(SelbetraCryptography.RijndaelEncrypt("", out key, out iv), key, iv));
        }
    }
}
