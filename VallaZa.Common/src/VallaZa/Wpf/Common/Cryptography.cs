/*
 * Encrypts and decrypts byte arrays with Windows DPAPI at machine scope and stores them in
 * streams. Each encryption makes 16 random entropy bytes and writes them before the protected
 * blob. Decryption reads that 16-byte prefix back and passes it as entropy to Unprotect, so both
 * sides must agree on the layout and size. Machine scope means only the same computer, under any
 * user account, can read the data back.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace VallaZa.Wpf.Common
{
    public class Cryptography
    {
        private static byte[] CreateRandomEntropy()

        {
            // The size must match the 16-byte prefix that DecryptDataFromStream reads.
            byte[] randomBytes = new byte[16];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(randomBytes);

            return randomBytes;
        }

        public static void EncryptDataToStream(byte[] data, Stream S)
        {
            byte[] Entropy = CreateRandomEntropy();
            // Each call makes new entropy, so encrypting the same data twice writes different
            // bytes.
            EncryptDataToStream(data, Entropy, DataProtectionScope.LocalMachine, S);
        }
        private static void EncryptDataToStream(byte[] Buffer, byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (Buffer.Length == 0)
            {
                throw new ArgumentException("Buffer");
            }
            if (Buffer == null)
            {
                throw new ArgumentNullException("Buffer");
            }
            if (Entropy.Length == 0)
            {
                throw new ArgumentException("Entropy");
            }
            if (Entropy == null)
            {
                throw new ArgumentNullException("Entropy");
            }
            if (S == null)
            {
                throw new ArgumentNullException("S");
            }

            byte[] encryptedData = ProtectedData.Protect(Buffer, Entropy, Scope);
            // If the stream is not writable, nothing is written and no exception is raised.
            if (S.CanWrite && encryptedData != null)
            {
                // The entropy goes out in plain form because Unprotect needs the same bytes back.
                S.Write(Entropy, 0, Entropy.Length);
                S.Write(encryptedData, 0, encryptedData.Length);
            }
        }

        public static byte[] DecryptDataFromStream(Stream S)
        {
            byte[] Entropy = new byte[16];
            // The stream must be positioned at the start of the saved data so that these 16 bytes
            // are the entropy prefix.
            S.Read(Entropy, 0, Entropy.Length);
            return DecryptDataFromStream(Entropy, DataProtectionScope.LocalMachine, S);
        }
        private static byte[] DecryptDataFromStream(byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (S == null)
            {
                throw new ArgumentNullException("S");
            }
            if (Entropy == null)
            {
                throw new ArgumentNullException("Entropy");
            }
            if (Entropy.Length == 0)
            {
                throw new ArgumentException("Entropy");
            }

            // This takes the blob length from the whole stream, so the stream must be seekable and
            // start at the prefix. A 250-byte file gives a 234-byte blob.
            byte[] inBuffer = new byte[S.Length - Entropy.Length];
            byte[] outBuffer;

            if (S.CanRead)
            {
                S.Read(inBuffer, 0, inBuffer.Length);
                // Unprotect throws a CryptographicException when the data was protected on another
                // machine or the bytes or entropy do not match.
                outBuffer = ProtectedData.Unprotect(inBuffer, Entropy, Scope);
            }
            else
            {
                throw new IOException("Could not read the stream.");
            }
            return outBuffer;
        }

    }
}
