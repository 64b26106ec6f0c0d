/*
 * Loads one embedded manifest resource in the static constructor and decodes it with
 * ResourceDecryptor.DecodeResource. ReadString then returns the interned string that starts at a
 * given byte offset in the decoded data.
 */
using System;
namespace Licensing
{
    internal class StringTable { internal static readonly byte[] stringData; static StringTable() {
            if (stringData == null) { string assemblyFile = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(@"U2hvcnRQb2ludC5Gb3VuZGF0aW9uLkNvbW1vbiQ=")); System.IO.Stream strm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyFile);
                stringData = ResourceDecryptor.DecodeResource(unchecked((long)0x61), strm); } }
        public StringTable() { }
        /// <summary>
        /// The prefix length is read by its top bits. With the top bit clear, one byte holds 0 to
        /// 127. With the bits 10, two bytes hold 14 bits, so 0x81 0x02 gives 258. With the bits 11,
        /// four bytes hold 30 bits. The length counts bytes, which are decoded as UTF-16, two per
        /// character.
        /// </summary>
        internal static string ReadString(int len) { int tmpLen = 0; if ((stringData[len] & 0x80) == 0) { tmpLen = (int)stringData[len]; len += 1; } else if ((stringData[len] & 0x40) == 0) { tmpLen = ((int)stringData[len] & ~0x80) << 8; tmpLen |= (int)stringData[len + 1]; len += 2; } else { tmpLen = ((int)stringData[len] & ~0xC0) << 24; tmpLen |= (int)stringData[len + 1] << 16; tmpLen |= (int)stringData[len + 2] << 8; tmpLen |= (int)stringData[len + 3]; len += 4; } if (tmpLen < 1) { return string.Empty; }
            string s = System.Text.Encoding.Unicode.GetString(stringData, len, tmpLen); return string.Intern(s); }
    } }
