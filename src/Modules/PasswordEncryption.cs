using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System.Text;

namespace GalvoLin.Modules
{
    /// <summary>
    /// Provides methods for encrypting and decrypting data using AES encryption.
    /// </summary>
    public class PasswordEncryption
    {
        // Key and IV strings for encryption (should be stored securely in real-world scenarios)
        private static readonly string keyString = "REPLACE_KEY_16B!";
        /// <summary>
        /// As UTF-8 bytes, the key must be 16, 24 or 32 bytes long and the IV exactly 16. Changing
        /// either one makes all previously stored ciphertext undecryptable.
        /// </summary>
        private static readonly string ivString = "1234567891011121";

        /// <summary>
        /// Encrypts the provided plain text using AES in SIC mode.
        /// </summary>
        /// <param name="plainText">The plain text to be encrypted.</param>
        /// <returns>The encrypted data as a base64 string.</returns>
        public static string EncryptData(string plainText)
        {
            // Convert key and IV to byte arrays
            var keyBytes = Encoding.UTF8.GetBytes(keyString);
            // The key and IV are fixed, so the same plain text always encrypts to the same base64
            // string.
            var ivBytes = Encoding.UTF8.GetBytes(ivString);

            // Convert plain text to byte array
            var plainBytes = Encoding.UTF8.GetBytes(plainText);

            // Initialize the cipher
            IBufferedCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine()));
            // SIC is counter mode and uses no padding, so the output is exactly as long as the
            // input.
            cipher.Init(true, new ParametersWithIV(new KeyParameter(keyBytes), ivBytes));

            // Create a buffer for the encrypted bytes
            var encryptedBytes = new byte[cipher.GetOutputSize(plainBytes.Length)];

            // Encrypt the plain text
            var encryptedLength = cipher.ProcessBytes(plainBytes, 0, plainBytes.Length, encryptedBytes, 0);
            // In counter mode DoFinal adds no bytes; it completes the operation and resets the
            // cipher.
            cipher.DoFinal(encryptedBytes, encryptedLength);

            // Convert encrypted data to a base64 string
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Decrypts the provided base64 encoded cipher text using AES in SIC mode.
        /// </summary>
        /// <param name="encryptedBase64">The base64 encoded cipher text to be decrypted.</param>
        /// <returns>The decrypted data as a string.</returns>
        public static string DecryptData(string encryptedBase64)
        {
            // Convert key and IV to byte arrays
            var keyBytes = Encoding.UTF8.GetBytes(keyString);
            var ivBytes = Encoding.UTF8.GetBytes(ivString);

            // Convert base64 encoded cipher text to byte array
            var encryptedBytes = Convert.FromBase64String(encryptedBase64);

            // Initialize the cipher
            IBufferedCipher cipher = new BufferedBlockCipher(new SicBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine()));
            // Counter mode applies the same keystream in both directions, so decrypting needs the
            // identical key and IV. Input that is not base64 throws FormatException above.
            cipher.Init(false, new ParametersWithIV(new KeyParameter(keyBytes), ivBytes));

            // Create a buffer for the decrypted bytes
            var decryptedBytes = new byte[cipher.GetOutputSize(encryptedBytes.Length)];

            // Decrypt the cipher text
            var decryptedLength = cipher.ProcessBytes(encryptedBytes, 0, encryptedBytes.Length, decryptedBytes, 0);
            // Trim strips whitespace from both ends of the decrypted text, so a value with leading
            // or trailing spaces does not round-trip unchanged.
            cipher.DoFinal(decryptedBytes, decryptedLength);

            // Convert decrypted data to a string and trim surrounding whitespace
            return Encoding.UTF8.GetString(decryptedBytes).Trim();
        }
    }
}
