using System;
using System.IO;
using System.Security.Cryptography;

namespace MAMPLib.Utility
{
    /// <summary>
    /// AES-256 on files. The AES and HMAC keys are derived from the given key with PBKDF2 and a
    /// random salt; the file holds salt, IV, cipher text and the HMAC-SHA256 of all three, so
    /// another key or a damaged file fails to decrypt.
    /// </summary>
    public static class SEAUtilities
    {
        private const int SaltSize = 16;
        private const int IVSize = 16;
        private const int MacSize = 32;
        private const int Iterations = 100000;

        public static bool AESEncryptFile(string inputFile, string outputFile, byte[] key, bool deleteInputFile)
        {
            return Transform(inputFile, outputFile, deleteInputFile, () =>
            {
                byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
                byte[] keys = Rfc2898DeriveBytes.Pbkdf2(key, salt, Iterations, HashAlgorithmName.SHA256, 64);
                using (Aes aes = Aes.Create())
                using (FileStream output = File.Create(outputFile))
                {
                    aes.Key = keys.AsSpan(0, 32).ToArray();
                    output.Write(salt);
                    output.Write(aes.IV);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
                    using (FileStream input = File.OpenRead(inputFile))
                    {
                        input.CopyTo(crypto);
                    }
                    output.Write(Mac(output, keys.AsSpan(32).ToArray(), output.Length));
                }
            });
        }

        public static bool AESDecryptFile(string inputFile, string outputFile, byte[] key, bool deleteInputFile)
        {
            return Transform(inputFile, outputFile, deleteInputFile, () =>
            {
                using (FileStream input = File.OpenRead(inputFile))
                {
                    byte[] salt = new byte[SaltSize];
                    byte[] iv = new byte[IVSize];
                    byte[] mac = new byte[MacSize];
                    long macStart = input.Length - MacSize;
                    input.ReadExactly(salt);
                    input.ReadExactly(iv);
                    input.Position = macStart;
                    input.ReadExactly(mac);

                    byte[] keys = Rfc2898DeriveBytes.Pbkdf2(key, salt, Iterations, HashAlgorithmName.SHA256, 64);
                    if (!CryptographicOperations.FixedTimeEquals(mac, Mac(input, keys.AsSpan(32).ToArray(), macStart)))
                    {
                        throw new CryptographicException();
                    }

                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = keys.AsSpan(0, 32).ToArray();
                        aes.IV = iv;
                        using (FileStream output = File.Create(outputFile))
                        using (CryptoStream crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            input.Position = SaltSize + IVSize;
                            Copy(input, macStart - input.Position, (buffer, count) => crypto.Write(buffer, 0, count));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs the job that writes outputFile from inputFile. False, with outputFile deleted, when
        /// the job throws; otherwise inputFile is deleted when asked.
        /// </summary>
        private static bool Transform(string inputFile, string outputFile, bool deleteInputFile, Action job)
        {
            try
            {
                job();
                if (deleteInputFile)
                {
                    File.Delete(inputFile);
                }
                return true;
            }
            catch (Exception)
            {
                File.Delete(outputFile);
                return false;
            }
        }

        /// <summary>
        /// HMAC-SHA256 of the stream's first length bytes.
        /// </summary>
        private static byte[] Mac(Stream stream, byte[] key, long length)
        {
            using (IncrementalHash hmac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, key))
            {
                stream.Position = 0;
                Copy(stream, length, (buffer, count) => hmac.AppendData(buffer, 0, count));
                return hmac.GetHashAndReset();
            }
        }

        /// <summary>
        /// Hands the next length bytes of the stream to the action, a buffer at a time.
        /// </summary>
        private static void Copy(Stream stream, long length, Action<byte[], int> action)
        {
            byte[] buffer = new byte[81920];
            while (length > 0)
            {
                int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                action(buffer, read);
                length -= read;
            }
        }
    }
}
