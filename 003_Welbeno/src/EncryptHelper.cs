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
                var result = rsa.Encrypt(Encoding.UTF8.GetBytes(str), false);
                return result;
            }
        }
        public static byte[] RSAEntryFromByte(string str, byte[] bs)
        {
            var strPemContent = Encoding.UTF8.GetString(bs);
            return RSAEncry(str, strPemContent);


        }
        #endregion

        #region AES加密解密
        public static string AESDecrypt(string str, string key, bool LogHttpPostRaw = false)
        {
            if (string.IsNullOrWhiteSpace(str)) return "";

            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = Convert.FromBase64String(str);
            using (var rm = new RijndaelManaged())
            {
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

                    return Convert.ToBase64String(resultArray, 0, resultArray.Length);
                }
            }
        }
        #endregion

        #region RSA
        static RSAParameters ParseRsaKeyFromPem(string e)
        {
            var r = new RSAParameters();

            int o;

            byte[] Q = DecodePem(e);

            o = 0;
            if (Q[o++] != 0x30)
            {
                var str = string.Format(LookupString(330), Q[0].ToString("x"));
                throw new Exception(str);
            }

            ReadLength(Q, ref o);
            o = o + 1 + 16;

            ReadLength(Q, ref o);
            o = o + 1 + 2;

            ReadLength(Q, ref o);
            o++;

            r.Modulus = ReadInteger(Q, ref o);

            r.Exponent = ReadInteger(Q, ref o);

            return r;

        }

        static byte[] DecodePem(string e)
        {
            string keyType = LookupString(442);
            string content = e;
            string header = string.Format(LookupString(466), keyType);
            string footer = string.Format(LookupString(512), keyType);

            int start = content.IndexOf(header) + header.Length;
            int end = content.IndexOf(footer, start);

            string base64 = content;
            if (end > 0 && start > 0 && end - start > 0)
                base64 = content.Substring(start, end - start);

            return Convert.FromBase64String(base64);
        }

        static int ReadLength(byte[] e, ref int o)
        {
            int s, z = 0;
            s = e[o];
            if (s == 0x00) throw new ArgumentOutOfRangeException("length", "长度超过4位整数");
            if (s >= 128)
            {
                s = s & 127;
                while (s-- > 0)
                {
                    o = o + 1;
                    z <<= 8;
                    z += e[o];
                }
            }
            else
            {
                z = s;
            }
            return z;
        }

        static byte[] ReadInteger(byte[] Q, ref int o)
        {
            var s = new { end0 = 0, end1 = 0, };
            int z;

            if (Q[o] != 0x02) throw new Exception("解析公钥模量，起始结束位错误");

            o = o + 1;

            z = ReadLength(Q, ref o);

            s = new
            {
                end0 = o + 1,
                end1 = o + z,
            };
            o = s.end0;

            while (Q[o] == 0x00) o++;

            if (Q[o] > 127)
            {
                s = new
                {
                    end0 = o,
                    end1 = s.end1,
                };
            }

            var result = (Q).Where((key, index) => index >= s.end0 && index <= s.end1).ToArray();
            o = s.end1 + 1;

            return result;

        }

        static string LookupString(int id)
        {
            return (string)ResourceHost.ResourceStrings.EaKoS1Mhs(id);
        }

        #endregion

        public static string Md5Hex(string data)
        {
            var sb = new StringBuilder();
            var bs = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(data));

            for (int i = 0; i < bs.Length; i++)
            {
                var b = bs[i];
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取文件的SHA1值
        /// </summary>
        public static string GetFileMD5(string filePath)
        {
            string Md5 = "";
            try
            {
                if (File.Exists(filePath))
                {
                    byte[] md5 = SHA1.Create().ComputeHash(File.ReadAllBytes(filePath));

                    Md5 = "";

                    for (int i = 0; i < md5.Length; i++)
                    {
                        byte by = md5[i];
                        Md5 += by.ToString("x2");
                    }
                }
                else
                {
                    Md5 = "";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("获取文件MD5出错 ", ex);
                Md5 = "";
            }
            return Md5;
        }
    }
}
