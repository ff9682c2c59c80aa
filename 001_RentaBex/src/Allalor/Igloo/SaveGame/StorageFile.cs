/*
 * Save and Reset share Write and differ only in which callback fills the payload. Load reverses
 * Write: it reads the header, decrypts when the stored flag says so, and passes a UTF-8
 * BinaryReader over the plain payload to the load callback. Load follows the flag stored in the
 * file, not the Encrypted property, so a file written before encryption was switched on still
 * loads, and the next save rewrites it in the new form. Load needs the file to exist because
 * ReadAllBytes throws otherwise; Save or Reset create it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Allalor.Igloo.SaveGame
{
    /// <summary>
    /// One data file under Application.persistentDataPath/SubPath. The file starts with the data
    /// version (int) and an encryption flag (bool); the rest is the payload written by the save or
    /// reset callback, AES-encrypted with a key made from Passkey when the flag is set. Load hands
    /// the stored version to the load callback so older layouts can still be read.
    /// </summary>
    public class StorageFile
    {
        private readonly string m_SubPath;
        private readonly string m_FileName;
        private readonly int m_Version;
        private readonly Action<StorageFile, BinaryReader, int> m_Loading;
        private readonly Action<StorageFile, BinaryWriter> m_Saving;
        private readonly Action<StorageFile, BinaryWriter> m_Reseting;

        public StorageFile(string aSubPath, string aFileName, int aVersion,
                           Action<StorageFile, BinaryReader, int> aLoading,
                           Action<StorageFile, BinaryWriter> aSaving,
                           Action<StorageFile, BinaryWriter> aReseting)
        {
            m_SubPath = aSubPath ?? string.Empty;
            m_FileName = aFileName;
            m_Version = aVersion;
            m_Loading = aLoading;
            m_Saving = aSaving;
            m_Reseting = aReseting;
            Encrypted = false;
            Passkey = string.Empty;
        }

        public bool Encrypted { get; set; }

        public string Passkey { get; set; }

        public string FileName
        {
            get { return m_FileName; }
        }

        public string SubPath
        {
            get { return m_SubPath; }
        }

        public int Version
        {
            get { return m_Version; }
        }

        public string FullPath
        {
            get { return Path.Combine(Path.Combine(Application.persistentDataPath, m_SubPath), m_FileName); }
        }

        public bool Exists()
        {
            return File.Exists(FullPath);
        }

        /// <summary>
        /// Reads only the encryption flag stored in the file header.
        /// </summary>
        public bool ReadIsEncrypted()
        {
            using (var stream = File.OpenRead(FullPath))
            using (var reader = new BinaryReader(stream))
            {
                // Skips the 4-byte version to reach the flag. Nothing after the header is read or
                // decrypted.
                reader.ReadInt32();
                return reader.ReadBoolean();
            }
        }

        public void Load()
        {
            byte[] content = File.ReadAllBytes(FullPath);
            int version;
            bool encrypted;
            byte[] payload;
            using (var stream = new MemoryStream(content))
            using (var reader = new BinaryReader(stream))
            {
                version = reader.ReadInt32();
                encrypted = reader.ReadBoolean();
                // The header is 5 bytes (an int, then a bool), so a 105-byte file leaves a
                // 100-byte payload, which is still encrypted if the flag was set.
                payload = reader.ReadBytes(content.Length - (int)stream.Position);
            }

            if (encrypted)
            {
                payload = Decrypt(payload, Passkey);
            }

            using (var stream = new MemoryStream(payload))
            using (var reader = new BinaryReader(stream, Encoding.UTF8))
            {
                if (m_Loading != null)
                {
                    m_Loading(this, reader, version);
                }
            }
        }

        public void Save()
        {
            Write(m_Saving);
        }

        /// <summary>
        /// Writes the defaults given by the reset callback, creating the file if needed.
        /// </summary>
        public void Reset()
        {
            Write(m_Reseting);
        }

        public void Delete()
        {
            if (Exists())
            {
                File.Delete(FullPath);
            }
        }

        private void Write(Action<StorageFile, BinaryWriter> aWriting)
        {
            byte[] payload;
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the writer is disposed. Disposing
                // the writer first makes sure every written byte is in the stream before ToArray.
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    if (aWriting != null)
                    {
                        aWriting(this, writer);
                    }
                }
                payload = stream.ToArray();
            }

            if (Encrypted)
            {
                // Only the payload is encrypted. The header written below stays readable, so Load
                // and ReadIsEncrypted can see the flag first.
                payload = Encrypt(payload, Passkey);
            }

            string path = FullPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Writing to a side file and then moving it over the target means that a failure while
            // writing leaves the previous save in place.
            string tempPath = path + ".tmp";
            using (var stream = File.Create(tempPath))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(m_Version);
                writer.Write(Encrypted);
                // The byte-array overload writes no length prefix. Load recovers the payload
                // length from the file size instead.
                writer.Write(payload);
            }
            File.Move(tempPath, path, true);
        }

        private static byte[] MakeKey(string aPasskey)
        {
            using (var sha = SHA256.Create())
            {
                // SHA-256 gives 32 bytes for a passkey of any length, so the result is always a
                // valid 256-bit AES key.
                return sha.ComputeHash(Encoding.UTF8.GetBytes(aPasskey ?? string.Empty));
            }
        }

        private static byte[] Encrypt(byte[] aData, string aPasskey)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = MakeKey(aPasskey);
                // A fresh random IV per save makes two saves of the same data differ. The IV is
                // stored in clear in front of the ciphertext so Decrypt can read it back.
                aes.GenerateIV();
                using (var stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(aData, 0, aData.Length);
                    }
                    // The CryptoStream is disposed first so the final padded block is flushed.
                    // ToArray still works even though that dispose also closed the MemoryStream.
                    return stream.ToArray();
                }
            }
        }

        private static byte[] Decrypt(byte[] aData, string aPasskey)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = MakeKey(aPasskey);
                // AES uses 128-bit blocks, so this reads back the 16-byte IV that Encrypt put
                // first.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(aData, iv, iv.Length);
                aes.IV = iv;
                // Everything after the IV is ciphertext, and the decryptor removes the padding.
                using (var input = new MemoryStream(aData, iv.Length, aData.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var output = new MemoryStream())
                {
                    crypto.CopyTo(output);
                    return output.ToArray();
                }
            }
        }
    }
}
