/*
 * Provides static helpers for RSA encryption with a key given as PEM text, AES-ECB string
 * encryption and decryption, an MD5 string digest and a SHA-1 file digest. RSA encryption first
 * passes the key text through DecodePem, then through ParseRsaKeyFromPem, which walks the DER
 * bytes with ReadLength and ReadInteger over a shared offset to pull out the modulus and exponent.
 * Only the encrypt direction exists for RSA. The AES pair are inverses when given the same key.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Welbeno
{
    public class EncryptHelper
    {
        #region RSA加密
        public static byte[] RSAEncry(string str, string _pemContent)
        {


            var rsaParameters = ParseRsaKeyFromPem(_pemContent);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(rsaParameters);
                // Passing false selects PKCS#1 v1.5 padding, and the ciphertext length equals the
                // modulus length in bytes.
                return rsa.Encrypt(Encoding.UTF8.GetBytes(str), false);
            }
        }
        public static byte[] RSAEntryFromByte(string str, byte[] bs)
        {
            // The bytes are read as UTF-8 text holding the PEM key.
            return RSAEncry(str, Encoding.UTF8.GetString(bs));


        }
        #endregion

        #region AES加密解密
        public static string AESDecrypt(string str, string key, bool LogHttpPostRaw = false)
        {
            // Blank input returns an empty string before the key is used.
            if (string.IsNullOrWhiteSpace(str)) return "";

            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Convert.FromBase64String(str);
            using (var rm = new RijndaelManaged())
            {
                // The UTF-8 key must come to 16, 24 or 32 bytes, or this assignment throws.
                rm.Key = keyArray;
                rm.Mode = CipherMode.ECB;
                rm.Padding = PaddingMode.PKCS7;
                using (var cTransform = rm.CreateDecryptor())
                {
                    var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    var result = Encoding.UTF8.GetString(resultArray);
                    if (LogHttpPostRaw)
                        LogHelper.Log.Info("[DEBUG AESDecrypt出参]" + result);
                    return result;
                }
            }
        }

        public static string AESEncrypt(string str, string key)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);
            using (var rm = new RijndaelManaged())
            {
                rm.Key = keyArray;
                rm.Mode = CipherMode.ECB;
                rm.Padding = PaddingMode.PKCS7;
                using (var cTransform = rm.CreateEncryptor())
                {
                    var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                    // The Base64 output is what AESDecrypt expects as input.
                    return Convert.ToBase64String(resultArray, 0, resultArray.Length);
                }
            }
        }
        #endregion

        #region RSA
        static RSAParameters ParseRsaKeyFromPem(string pem)
        {
            var rsaParameters = new RSAParameters();

            int offset;

            byte[] der = DecodePem(pem);

            offset = 0;
            // The first byte must be the DER SEQUENCE tag.
            if (der[offset++] != 0x30)
            {
                throw new Exception(string.Format(LookupString(330), der[0].ToString("x")));
            }

            ReadLength(der, ref offset);
            // ReadLength leaves offset on the last length byte, so one more step passes it. The
            // following 16 bytes are then skipped at a fixed count, so only keys whose header
            // matches that size parse correctly.
            offset = offset + 1 + 16;

            ReadLength(der, ref offset);
            offset = offset + 1 + 2;

            ReadLength(der, ref offset);
            // The skips above leave offset on a length byte. Stepping past it reaches the INTEGER
            // tag that ReadInteger checks.
            offset++;

            rsaParameters.Modulus = ReadInteger(der, ref offset);

            rsaParameters.Exponent = ReadInteger(der, ref offset);

            return rsaParameters;

        }

        static byte[] DecodePem(string content)
        {
            string keyType = LookupString(442);
            string header = string.Format(LookupString(466), keyType);
            string footer = string.Format(LookupString(512), keyType);

            // If the footer is not found after the header position, end is -1 and the whole
            // content is decoded as Base64. Line breaks between the markers are ignored by
            // Convert.FromBase64String.
            int start = content.IndexOf(header) + header.Length;
            int end = content.IndexOf(footer, start);

            string base64 = content;
            if (end > 0 && start > 0 && end - start > 0)
                base64 = content.Substring(start, end - start);

            return Convert.FromBase64String(base64);
        }

        static int ReadLength(byte[] der, ref int offset)
        {
            int lengthByte, length = 0;
            lengthByte = der[offset];
            // For example, the bytes 0x82 0x01 0x0A give a count of 2 and a length of 0x010A =
            // 266. In that case offset ends on the 0x0A byte.
            if (lengthByte == 0x00) throw new ArgumentOutOfRangeException("length", "长度超过4位整数");
            if (lengthByte >= 128)
            {
                lengthByte = lengthByte & 127;
                while (lengthByte-- > 0)
                {
                    offset = offset + 1;
                    length <<= 8;
                    length += der[offset];
                }
            }
            else
            {
                length = lengthByte;
            }
            return length;
        }

        static byte[] ReadInteger(byte[] der, ref int offset)
        {
            var range = new { start = 0, end = 0, };
            int length;

            if (der[offset] != 0x02) throw new Exception("解析公钥模量，起始结束位错误");

            offset = offset + 1;

            length = ReadLength(der, ref offset);

            // Both bounds are inclusive. Start is the first content byte after the length, and end
            // is the last content byte.
            range = new
            {
                start = offset + 1,
                end = offset + length,
            };
            offset = range.start;

            while (der[offset] == 0x00) offset++;

            // Leading zero bytes are dropped only when the next byte has its high bit set. For
            // example, 00 C3 … begins at C3, while exponent 01 00 01 keeps all three bytes.
            if (der[offset] > 127)
            {
                range = new
                {
                    start = offset,
                    end = range.end,
                };
            }

            var result = der.Where((b, index) => index >= range.start && index <= range.end).ToArray();
            // Leaves offset on the tag of the next element, so the exponent read can follow the
            // modulus.
            offset = range.end + 1;

            return result;

        }

        static string LookupString(int id)
        {
            return ResourceHost.ResourceStrings.EaKoS1Mhs(id);
        }

        #endregion

        public static string Md5Hex(string data)
        {
            var sb = new StringBuilder();
            var bs = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(data));

            for (int i = 0; i < bs.Length; i++)
            {
                // Gives 32 lowercase hex characters.
                sb.Append(bs[i].ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取文件的SHA1值
        /// </summary>
        public static string GetFileMD5(string filePath)
        {
            string hash = "";
            try
            {
                if (File.Exists(filePath))
                {
                    // The digest is SHA-1, so the result is 40 lowercase hex characters.
                    byte[] hashBytes = SHA1.Create().ComputeHash(File.ReadAllBytes(filePath));

                    hash = "";

                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        hash += hashBytes[i].ToString("x2");
                    }
                }
                else
                {
                    hash = "";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("获取文件MD5出错 ", ex);
                // A missing file and any read or hash error both return an empty string. Only the
                // error case is logged.
                hash = "";
            }
            return hash;
        }
    }
}
