using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Selbetra.Webterminal.Updateservice.Manager
{
    /// <summary>
    /// Diese Klasse kapselt alle Verschlüsselungsfunktionen, die in der
    /// Updateanwendung benötigt werden.
    /// </summary>
    public static class SelbetraCryptography
    {
        /// <summary>
        /// Der öffentliche Schlüssel, um Erstellung und Update zu verifizieren.
        /// </summary>
        public static readonly string DsaPublicKey = "<DSAKeyValue>\r\n                <P>2ALGaAMQg1Sc6Ok1g62FbvC8IYpB/9ACxlWnX+BL3xIYYfUT5PIXHg3/ELvmiXlCeJnF6Gd03TQU7iS8ygyEpdxR4MpHaFEebcSSq7Bjj2fD+7M9MoJdXhibaBI44OMOpLlgeRMH2ibNWMcczcdMwrBpCz4kTzO39IvQTFIFnBc=</P>\r\n                <Q>rRTCzyUTfZ9/h6KxxvMfh4+IT4E=</Q><G>gbJ4NtHJLy88IP9lboqWgUS5cVVUCAlNrKvYlb6/dV5e5Ky9xSK8YVRx+UHdqQhgRYfArIl8AVDtKkXqlGZmYSbySqzfXNWED6hG5fv9FKNnv8mWNPn1slBV1RBvrnjVR4lPaaOslHWPn+2v3lRGm7rVI2hngngiMIuPLy1b5Do=</G>\r\n                <Y>UHhTJMwBydPiPrz4QVQQ91fIU6MGb/mwVIJJrM9lWnPgocR9FyLszS4dwbQmnfd/AoSy8XuJBit1pb8i/aICBdzDYEd+4zrDKeIZlkXStbG2hIKVIGGUpr2oNgbTZ7u7PtzQUrXC3cCCxWXfRbI0evOOMTRMrNm4RGklRKNE/uo=</Y>\r\n                <J>AAAAAT9/D1FkwDNiX8KZmoXruY+ZWrC4uD+eHhEwmDaBkE2T1HwTPLCdywjwv1/YVIlx1ZzYdS7agZ1dFEiP3GblF+EpvUk8D1PgwB/eA408PcSycVNhV7Oopz6ms1/FTO87X/nEuj15BucaL0JHFg==</J>\r\n                <Seed>Gz8XXHCZlDeAQnmOUVNb58yfBCg=</Seed>\r\n                <PgenCounter>Ab8=</PgenCounter>\r\n            </DSAKeyValue>";

        /// <summary>
        /// Signiert einen String und gibt die resultierende Signatur zurueck
        /// </summary>
        /// <param name="xStringToSign">Zu signierender String</param>
        /// <param name="xPrivateKeyForSign">Privater Schlüssel</param>
        /// <returns>Signatur</returns>
        public static string DsaSign(string xStringToSign, string xPrivateKeyForSign)
        {
            // Returns the signature as base64, computed over the UTF-8 bytes of the text. A null
            // text throws here, unlike DsaVerify.
            string sig = string.Empty;
            using (DSACryptoServiceProvider DSA = new DSACryptoServiceProvider())
            {
                byte[] dataToSign = Encoding.UTF8.GetBytes(xStringToSign);
                // The XML must contain the private parameters. With a public-only key, SignData
                // throws.
                DSA.FromXmlString(xPrivateKeyForSign);
                sig = Convert.ToBase64String(DSA.SignData(dataToSign));
            }

            return sig;
        }

        /// <summary>
        /// Prüft ob die übergegebene Signatur für den übergebenen String korrekt ist.
        /// </summary>
        /// <param name="xStringToSign">Signierter String</param>
        /// <param name="xPublicKey">Öffentlicher Schlüssel</param>
        /// <param name="xSignaturToCompareTo">Zu prüfende Signatur</param>
        /// <returns>true = Signatur stimmt überein, false = Signatur ungültig</returns>
        public static bool DsaVerify(string xStringToSign, string xPublicKey, string xSignaturToCompareTo)
        {
            bool verified = false;

            using (DSACryptoServiceProvider DSA = new DSACryptoServiceProvider())
            {
                // A null text is treated as the empty string. Signing and verifying must use the
                // same UTF-8 encoding, or any non-ASCII text fails verification.
                byte[] dataToSign = Encoding.UTF8.GetBytes(xStringToSign ?? string.Empty);
                DSA.FromXmlString(xPublicKey);
                // A signature that is not valid base64 throws a FormatException instead of
                // returning false.
                byte[] signature = Convert.FromBase64String (xSignaturToCompareTo);
                verified = DSA.VerifyData(dataToSign, signature);
            }
            return verified;
        }

        /// <summary>
        /// Generiert einen DES-Schlüssel.
        /// </summary>
        /// <returns>8-Byte Bytesequenz</returns>
        private static byte[] GenerateDesKey()
        {
            // Builds the key from the even-indexed bytes 0, 2, …, 14 of a new GUID.
            byte[] key = new byte[8];
            byte[] guidBytes = Guid.NewGuid().ToByteArray();
            for (int i = 0; i < 8; i++)
            {
                key[i] = guidBytes[i * 2];
            }
            return key;
        }



        /// <summary>
        /// Mit einem Rijndael decryptet diese Methode einen Ciphertext auf einen Klartext.
        /// </summary>
        /// <param name="xEncryptedText">Base64-Codierter Ciphertext</param>
        /// <param name="xFirstKey">Rijndael-Key #1</param>
        /// <param name="xSecondKey">Rijndael-Key #2</param>
        /// <returns>Klartext</returns>
        public static string RijndaelDecrypt(string xEncryptedText, byte[] xFirstKey, byte[] xSecondKey)
        {
            string retval = "";
            // Null or empty input returns "" and never touches the keys.
            if (!String.IsNullOrEmpty(xEncryptedText))
            {
                byte[] encryptedTextBytes = Convert.FromBase64String(xEncryptedText);
                Rijndael rijndael = Rijndael.Create();
                // xSecondKey is the IV and xFirstKey the key, as RijndaelEncrypt returns them.
                // With the default 128-bit block the IV must be 16 bytes and the key 16, 24 or 32
                // bytes.
                rijndael.IV = xSecondKey;
                rijndael.Key = xFirstKey;
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
                cryptoStream.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
                cryptoStream.Flush();
                // Close writes the final block and removes the padding. A wrong key or IV usually
                // throws here. ToArray still works on the closed MemoryStream.
                cryptoStream.Close();
                retval = Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            else
            {
                retval = "";
            }
            return retval;
        }

        /// <summary>
        /// Mit einem Rijndael encryptet diese Methode einen Klartext auf einen Ciphertext.
        /// </summary>
        /// <param name="xPlainText">Klartext</param>
        /// <param name="xFirstKey">Rijndael-Key #1</param>
        /// <param name="xSecondKey">Rijndael-Key #2</param>
        /// <returns>Base64-Codierter Ciphertext</returns>
        public static string RijndaelEncrypt(string xPlainText,out byte[] xFirstKey, out byte[] xSecondKey)
        {
            string retval = "";
            Rijndael rijndael = Rijndael.Create();
            // A fresh random key and IV are made on every call. The ciphertext can only be
            // decrypted with both returned arrays, and they are returned even when the text is
            // empty.
            rijndael.GenerateIV();
            rijndael.GenerateKey();
            xSecondKey = rijndael.IV;
            xFirstKey = rijndael.Key;

            if (!String.IsNullOrEmpty(xPlainText))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xPlainText);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
                cryptoStream.Write(bytes, 0, bytes.Length);
                // Writes the padded last block; it must come before ToArray or the output is cut
                // short. For example, 5 plaintext bytes give 16 cipher bytes (24 base64 chars),
                // and 20 bytes give 32 (44 chars).
                cryptoStream.FlushFinalBlock();
                memoryStream.Flush();
                retval = Convert.ToBase64String(memoryStream.ToArray());
                cryptoStream.Close();
            }
            else
            {
                retval = "";
            }

            return retval;
        }
    }
}
