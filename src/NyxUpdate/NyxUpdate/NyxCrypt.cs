/*
 * Encrypts and decrypts strings with 256-bit Rijndael, using a 256-bit block and PKCS7 padding,
 * with the key and IV both derived from one fixed string. Plaintext is taken as UTF-16 bytes, and
 * ciphertext is carried as uppercase hex, two characters per byte, so EncryptString's output is
 * the form DecryptString expects. Each instance configures its cipher once and keeps the last
 * caught exception in ErrExc. The static helpers build a fresh instance per call, so what one
 * produces the other can read back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NyxUpdate
{
    internal class NyxCrypt
    {
            /// <summary>
            /// Source of both key and IV; only its first 16 characters count, and shorter values
            /// are padded with '#'.
            /// </summary>
            private readonly string Key = "ENCRYPTION_KEY_PLACEHOLDER";

            private RijndaelManaged rij;
            /// <summary>
            /// Set by EncryptString or DecryptString when they catch an exception; nothing clears
            /// it on later successful calls.
            /// </summary>
            private Exception errExc;
            private CultureInfo ci = CultureInfo.InvariantCulture;

            public System.Exception ErrExc { get { return this.errExc; } }

            public NyxCrypt()
            {
                    rij = new RijndaelManaged();
                    rij.KeySize = 256;
                    // The IV setter checks length against BlockSize, so the block size must be 256
                    // before the 32-byte IV is assigned.
                    rij.BlockSize = 256;
                    // Both come from the same string through the same method, so IV and key are
                    // the identical 32 bytes.
                    rij.IV = GetInitKeyVektor(Key);
                    rij.Key = GetFrmtByteKey(Key);
                    rij.Padding = PaddingMode.PKCS7;
            }

            /// <summary>
            /// Fits the string to exactly 16 characters: a 5-character key gets 11 '#' appended,
            /// and a 20-character key loses its last 4.
            /// </summary>
            private static byte[] GetFrmtByteKey(string key)
            {
                    // one byte = 8bit 
                    // 256 bit = 32 byte needed
                    // c# keytyp Unicode = 2 byte
                    // string.length 16, aber keytyp Unicode --> 32 byte

                    int keyLength = 16;

                    if (key.Length > keyLength)
                    {
                            key = key.Substring(0, keyLength);
                    }
                    else if (key.Length < keyLength)
                    {
                            key = key.PadRight(keyLength, '#');
                    }

                    // UTF-16 uses two bytes per char, so 16 chars always give 32 bytes, the 256
                    // bits the cipher needs.
                    return Encoding.Unicode.GetBytes(key);
            }

            private static byte[] GetInitKeyVektor(string key)
            {
                    return NyxCrypt.GetFrmtByteKey(key);
            }

            /// <summary>
            /// Returns uppercase hex, or an empty string for empty input or a caught
            /// ArgumentException. Input must not be null, since Length is read first. Example:
            /// "abc" is 6 bytes, padded to one 32-byte block, giving 64 hex characters.
            /// </summary>
            public string EncryptString(string strInput)
            {
                    string encstr = String.Empty;

                    if (strInput.Length == 0)
                    {
                            return encstr;
                    }

                    MemoryStream memestr = null;
                    CryptoStream crystr = null;

                    try
                    {
                            memestr = new MemoryStream();
                            crystr = new CryptoStream(memestr, rij.CreateEncryptor(), CryptoStreamMode.Write);

                            UnicodeEncoding unicode = new UnicodeEncoding();
                            byte[] bytestr = unicode.GetBytes(strInput);
                            crystr.Write(bytestr, 0, bytestr.Length);
                            // Writes the padded final block; without it ToArray would miss the
                            // last block.
                            crystr.FlushFinalBlock();

                            byte[] cryptstr = memestr.ToArray();
                            StringBuilder strBuilder = new StringBuilder();

                            foreach (byte currbyte in cryptstr)
                            {
                                    strBuilder.Append(currbyte.ToString("X2", ci));
                            }

                            encstr = strBuilder.ToString();
                    }
                    catch (ArgumentException e)
                    {
                            this.errExc = e;

                    }
                    finally
                    {
                            if (crystr != null)
                            {
                                    crystr.Dispose();
                            }

                            if (memestr != null)
                            {
                                    memestr.Dispose();
                            }

                    }

                    return encstr;
            }

            /// <summary>
            /// Returns false only on a CryptographicException, such as invalid padding or a length
            /// that is not a whole number of blocks. Empty input and non-hex text both return true
            /// with an empty result.
            /// </summary>
            public bool DecryptString(string input, ref string decrypted)
            {
                    if (input.Length == 0)
                    {
                            decrypted = "";
                            return true;
                    }

                    MemoryStream ms = null;
                    CryptoStream cs = null;

                    try
                    {
                            byte[] data = new byte[input.Length / 2];
                            int index = 0;

                            // The i + 1 check drops a trailing odd character, matching the Length
                            // / 2 array size: "4A3" yields the single byte 0x4A.
                            for (int i = 0; i < input.Length && i + 1 < input.Length; i += 2)
                            {
                                    data[index] = Byte.Parse(input.Substring(i, 2), NumberStyles.AllowHexSpecifier, ci);
                                    index++;
                            }

                            ms = new MemoryStream(data);
                            cs = new CryptoStream(ms, rij.CreateDecryptor(), CryptoStreamMode.Read);
                            // The buffer is the ciphertext length, never shorter than the
                            // plaintext, so bytes past the text stay zero.
                            byte[] byteList = new byte[data.Length];
                            cs.Read(byteList, 0, byteList.Length);
                            // Zero bytes decode to '\0' and are removed, along with any '\0' in
                            // the original text. For "abc", the 32-byte buffer leaves 26 zero
                            // bytes, which become 13 '\0' characters.
                            decrypted = Encoding.Unicode.GetString(byteList).Replace("\0", "");
                    }
                    catch (System.FormatException)
                    {
                            decrypted = "";
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                            errExc = e;
                            return false;
                    }
                    finally
                    {
                            if (cs != null)
                                    cs.Dispose();

                            if (ms != null)
                                    ms.Dispose();
                    }

                    return true;
            }

            /// <summary>
            /// The instance is local, so a failed call's ErrExc cannot be read by the caller.
            /// </summary>
            public static bool DecryptPasw(string password, ref string decrypted)
            {
                    NyxCrypt crypt = new NyxCrypt();
                    return crypt.DecryptString(password, ref decrypted);
            }
            public static string EncryptPasw(string password)
            {
                    NyxCrypt crypt = new NyxCrypt();
                    return crypt.EncryptString(password);

            }

    }

}
