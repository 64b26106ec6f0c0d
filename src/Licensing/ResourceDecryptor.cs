/*
 * Reads a stream whose first byte, bitwise inverted, holds flags, skips two more header bytes,
 * then may DES-decrypt the rest, may inflate it with Deflate, and returns the resulting bytes.
 * DecodeResource calls DecodeSynchronized, which holds a static lock because both working buffers
 * are static MemoryStreams reused by every call. If the locked path throws
 * HostProtectionException, DecodePayload runs without the lock. When the eight stored key bytes
 * are all zero, the key comes from the public key token in the executing assembly's name. With
 * neither flag set, the bytes after the header are returned as read.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
namespace Licensing
{
    internal class ResourceDecryptor
    {
        /// <summary>
        /// Serializes DecodePayload calls made through DecodeSynchronized so they do not write into
        /// the shared buffers at the same time.
        /// </summary>
        private static readonly object syncRoot;
        /// <summary>
        /// Shared output of the DES step. Each call resets its Position to 0 and writes from there.
        /// </summary>
        private static readonly MemoryStream decryptBuffer;
        /// <summary>
        /// Shared output of the Deflate step, reset and reused in the same way as decryptBuffer.
        /// </summary>
        private static readonly MemoryStream inflateBuffer;

        static ResourceDecryptor()
        {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }

        public ResourceDecryptor() { }

        /// <summary>
        /// Finds "PublicKeyToken=" or its lowercase form, skips the 15-character label, and returns
        /// null for a "null" token or on any exception, such as a name too short for 16 characters.
        /// On a little-endian machine, reversing the bytes makes them follow the hex text:
        /// "0123456789abcdef" becomes 01 23 45 67 89 AB CD EF.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;
                int index = name.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = name.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return null;
                }
                index += 15;
                if (name[index] == 'n' || name[index] == 'N')
                {
                    return null;
                }
                string token = name.Substring(index, 16);
                long value = long.Parse(token, NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] DecodeSynchronized(Stream stream)
        {
            lock (syncRoot)
            {
                return DecodePayload(97L, stream);
            }
        }

        /// <summary>
        /// Falls back to an unlocked DecodePayload call only when the locked path throws
        /// HostProtectionException.
        /// </summary>
        internal static byte[] DecodeResource(long seed, Stream stream)
        {
            try
            {
                return DecodeSynchronized(stream);
            }
            catch (HostProtectionException)
            {
                return DecodePayload(97L, stream);
            }
        }

        internal static byte[] DecodePayload(long seed, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = null;
            // Flag bit 2 selects DES and bit 8 selects Deflate. A stored 0xF5 inverts to 0x..0A,
            // which sets both bits. An empty stream gives ReadByte -1, which inverts to 0, so no
            // flag is set.
            ushort flags = (ushort)stream.ReadByte();
            flags = (ushort)~flags;
            for (int i = 1; i < 3; i++)
            {
                stream.ReadByte();
            }

            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // The IV comes first and the key second, each 8 bytes, so the DES header is 3 + 8
                // + 8 = 19 bytes.
                stream.Read(iv, 0, 8);
                des.IV = iv;
                byte[] key = new byte[8];
                stream.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte b in key)
                {
                    if (b != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }
                if (keyIsEmpty)
                {
                    // If the assembly has no token, key is null and the Key assignment below
                    // throws.
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = key;

                decryptBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                byte[] output = new byte[decryptor.OutputBlockSize];
                byte[] block = new byte[blockSize];
                int position = (int)stream.Position;
                // Only whole blocks that are not the last one go through TransformBlock, so the
                // final, possibly padded block always reaches TransformFinalBlock. For example,
                // with a length of 43 the loop starts at 19, processes the blocks at 19 and 27,
                // and leaves 8 bytes at 35 for the final call.
                while (position + blockSize < stream.Length)
                {
                    stream.Read(block, 0, blockSize);
                    int written = decryptor.TransformBlock(block, 0, blockSize, output, 0);
                    decryptBuffer.Write(output, 0, written);
                    position += blockSize;
                }
                int remaining = (int)(stream.Length - position);
                stream.Read(block, 0, remaining);
                byte[] last = decryptor.TransformFinalBlock(block, 0, remaining);
                decryptBuffer.Write(last, 0, last.Length);
                // The decrypted bytes, rewound, become the input for the Deflate step.
                source = decryptBuffer;
                source.Position = 0L;
                result = decryptBuffer;
            }

            if ((flags & 8) != 0)
            {
                // Any exception while inflating is swallowed, and result keeps its earlier value:
                // the decrypt buffer or null.
                try
                {
                    inflateBuffer.Position = 0L;
                    // source is the decrypt buffer after DES, or else the original stream
                    // positioned just after the header.
                    DeflateStream deflate = new DeflateStream(source, CompressionMode.Decompress);
                    int chunkSize = 1000;
                    byte[] chunk = new byte[chunkSize];
                    int read;
                    do
                    {
                        read = deflate.Read(chunk, 0, chunkSize);
                        if (read > 0)
                        {
                            inflateBuffer.Write(chunk, 0, read);
                        }
                    } while (read >= chunkSize);
                    result = inflateBuffer;
                }
                catch (Exception)
                {
                }
            }

            if (result != null)
            {
                return result.ToArray();
            }

            // With no flag set, everything after the header is copied out unchanged.
            byte[] raw = new byte[stream.Length - stream.Position];
            stream.Read(raw, 0, raw.Length);
            return raw;
        }
    }
}
