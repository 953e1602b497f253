using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Welbeno;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own empty directory, and
    /// Dispose removes it recursively.
    /// </summary>
    public class ConfigXmlTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SetSavesMainAndBackupAndANewLoadReadsTypedValues()
        {
            ConfigXml config = ConfigXml.LoadFile(_dir, "a.xml", "a.bak");
            config.SetString("name", "扫码");
            config.SetInt("count", 42);
            config.SetBool("on", true);
            config.SetDecimal("price", 2.5m);
            config["note"] = null;

            Assert.Contains("<count>42</count>", File.ReadAllText(Path.Combine(_dir, "a.xml")));
            Assert.Contains("<count>42</count>", File.ReadAllText(Path.Combine(_dir, "a.bak")));
            ConfigXml again = ConfigXml.LoadFile(_dir, "a.xml", "a.bak");
            Assert.Equal("扫码", again["name"]);
            Assert.Equal(42, again.GetInt("count"));
            Assert.True(again.GetBool("on"));
            Assert.Equal(2.5m, again.GetDecimal("price"));
            // A key set to null reads back as empty, so GetString returns the supplied default
            // instead.
            Assert.Equal("dflt", again.GetString("note", "dflt"));
        }

        [Fact]
        public void LoadFallsBackToBackupThenToAnEmptyDocument()
        {
            File.WriteAllText(Path.Combine(_dir, "a.xml"), "<config><k>broken");
            File.WriteAllText(Path.Combine(_dir, "a.bak"), "<config><k>from backup</k></config>");
            Assert.Equal("from backup", ConfigXml.LoadFile(_dir, "a.xml", "a.bak")["k"]);
            // Without a backup name, a broken main file gives an empty document, and a missing key
            // reads as "".
            Assert.Equal("", ConfigXml.LoadFile(_dir, "a.xml")["k"]);
            // A missing main file does not try the backup.
            Assert.Equal("", ConfigXml.LoadFile(_dir, "missing.xml", "a.bak")["k"]);
        }

        [Fact]
        public void GettersCacheTheFirstAnswerAndParseStrictly()
        {
            File.WriteAllText(Path.Combine(_dir, "a.xml"), "<config><n>abc</n><b>True</b><big>3000000000</big></config>");
            ConfigXml config = ConfigXml.LoadFile(_dir, "a.xml");
            // "abc" is not an int, so 5 is returned, and that answer is cached for later calls on
            // the key.
            Assert.Equal(5, config.GetInt("n", 5));
            // The cached 5 wins over the new default of 7.
            Assert.Equal(5, config.GetInt("n", 7));
            // 3000000000 is above int.MaxValue (2147483647), so the default is returned.
            Assert.Equal(-1, config.GetInt("big", -1));
            // The stored text "True" reads as false here, not as the default true.
            Assert.False(config.GetBool("b", true));
            Assert.Equal("first", config.GetString("missing", "first"));
            Assert.Equal("first", config.GetString("missing", "second"));
        }

        [Fact]
        public void DecimalWrittenUnderACommaCultureFallsBackToTheDefaultUnderADotCulture()
        {
            // Culture is per thread, so it is saved here and restored in finally; otherwise later
            // tests on this thread would run under en-US.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                ConfigXml.LoadFile(_dir, "a.xml").SetDecimal("price", 2.5m);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // The value saved under de-DE is not read back under en-US, so the default 1 is
                // returned.
                Assert.Equal(1m, ConfigXml.LoadFile(_dir, "a.xml").GetDecimal("price", 1m));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void XmlNodesAreReadCreatedAndAppended()
        {
            ConfigXml config = ConfigXml.LoadFile(_dir, "a.xml");
            Assert.Null(config.GetXmlNode(" "));
            Assert.Null(config.GetXmlNode("list"));
            System.Xml.XmlNode list = config.GetOrCreateXmlNode("list");
            Assert.Same(list, config.GetOrCreateXmlNode("list"));
            config.CreateXmlNode(list, "item").InnerText = "1";
            config.CreateXmlNode(list, "item").InnerText = "2";
            Assert.Null(config.CreateXmlNode(null, "item"));
            config.Save();
            Assert.Equal("12", ConfigXml.LoadFile(_dir, "a.xml").GetXmlNode("list").InnerText);
            // Loading without a backup name leaves PathConfigBak null.
            Assert.Null(config.PathConfigBak);
        }
    }

    public class EncryptHelperTests
    {
        private const string PublicKey = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDbbQe9G5mOrIOGMUbFs4yKOco++8Cp6DDYE/dPvOMwqcKGvza2XOCiPHbPXmvW6J0ucYcVBg3Q66c1ISj2SDMxJs46Nvo/d4XOFyNNzC5tyM7T2ULatCnrrQovVJUgr3UqT/Nf4587dtgdJ/1YszlxLCbGLmM6ui2CGsOBdppVAwIDAQAB";
        private const string PrivateKey = "<RSAKeyValue><Modulus>220HvRuZjqyDhjFGxbOMijnKPvvAqegw2BP3T7zjMKnChr82tlzgojx2z15r1uidLnGHFQYN0OunNSEo9kgzMSbOOjb6P3eFzhcjTcwubcjO09lC2rQp660KL1SVIK91Kk/zX+OfO3bYHSf9WLM5cSwmxi5jOrotghrDgXaaVQM=</Modulus><Exponent>AQAB</Exponent><P>81mdZ6tsXso/7q4nDED1KGz5/fXOsxfARAUH28pSb25hI4KlyGWSeKzBJEBKJHiyG8Wra8SqXL7z46yxv0nDnQ==</P><Q>5tULUSlAHxl+gxxmBUCVBNGbHXcIMsZlJu48vNl3/MD1mTKoC86MbONErTe9w9gBKaRUAEwE+opvWmIl7N2pHw==</Q><DP>B4IOTzKEx2/qBQ0uezxN1A94rxM0a2YiMncNRQS7AmEfch8HymUH3d1GoD2zi+iFZkH1BgAtWWsyzyV23nYCKQ==</DP><DQ>LUU5C/jQF4lTc3k9VOhekWxeRIAUvoiETAdLKCpqSsq5IAt8Q5yFk9FapbIZ6G/Tgow04T4Hd+9weURodbTfNw==</DQ><InverseQ>kIMC3lPpTkWkrnInyyU0KAtQDozM+h4dtyO+hqvRhHS+yIJyCXVXOTNMG67gw0s6IBqrWPggg+LH63nG80askA==</InverseQ><D>YoMFuWodu8dJ2UJgQrxEeX5OhY5jRiS/YRM9sifcW+mrMvG/74mtNEkvEhSTF84hW0uO2Op543UZAapciI2LpU2iSiC3X9ABaULToNtuaVVbIj/6SIUi0eS0AzjTteXIAKAXeuY/MXksQ4YNnmMqsK9Zy2ZMxtVkE1MFLUF96zk=</D></RSAKeyValue>";

        private static string Decrypt(byte[] data)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PrivateKey);
                // false selects PKCS#1 v1.5 padding, so EncryptHelper has to encrypt with the same
                // padding for this to decrypt.
                return Encoding.UTF8.GetString(rsa.Decrypt(data, false));
            }
        }

        [Fact]
        public void RsaEncryptsWithTheBase64PublicKey()
        {
            Assert.Equal("扫码 secret", Decrypt(EncryptHelper.RSAEncry("扫码 secret", PublicKey)));
            // This overload takes the Base64 key text as UTF-8 bytes, not the decoded DER bytes.
            Assert.Equal("bytes", Decrypt(EncryptHelper.RSAEntryFromByte("bytes", Encoding.UTF8.GetBytes(PublicKey))));
            // Not a DER sequence.
            Assert.ThrowsAny<Exception>(() => EncryptHelper.RSAEncry("x", Convert.ToBase64String(new byte[] { 2, 1, 0 })));
        }

        [Fact]
        public void AesRoundTripsAndMatchesAnotherImplementation()
        {
            // The fixed ciphertext pins mode, padding, IV and key handling. Changing any of them
            // breaks interop with the other implementation.
            Assert.Equal("WMK5RPO0UPoY4/k7GhRo3g==", EncryptHelper.AESEncrypt("扫码 data", "0123456789abcdef"));
            Assert.Equal("扫码 data", EncryptHelper.AESDecrypt("WMK5RPO0UPoY4/k7GhRo3g==", "0123456789abcdef", true));
            Assert.Equal("", EncryptHelper.AESDecrypt(" ", "0123456789abcdef"));
            // A wrong key has to surface as a CryptographicException, not as garbled text.
            Assert.ThrowsAny<CryptographicException>(() => EncryptHelper.AESDecrypt("WMK5RPO0UPoY4/k7GhRo3g==", "fedcba9876543210"));
        }

        [Fact]
        public void HashesAreTwoHexDigitsPerByte()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", EncryptHelper.Md5Hex("abc"));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "hello");
            // The expected digest has 40 hex digits, which is 20 bytes.
            Assert.Equal("aaf4c61ddcc5e8a2dabede0f3b482cd9aea9434d", EncryptHelper.GetFileMD5(file));
            File.Delete(file);
            // Once the file is deleted, the result is "" rather than an exception.
            Assert.Equal("", EncryptHelper.GetFileMD5(file));
        }
    }

    public class PublicHelperTests
    {
        [Fact]
        public void RandomTextHasTheLengthAndOnlyLettersAndDigits()
        {
            string text = PublicHelper.GetRandomChar(200);
            Assert.Equal(200, text.Length);
            Assert.Matches("^[a-zA-Z0-9]+$", text);
            // Two equal 200-character draws from 62 symbols are practically impossible, so this
            // check does not flake.
            Assert.NotEqual(text, PublicHelper.GetRandomChar(200));
            Assert.Equal("", PublicHelper.GetRandomChar(0));
        }
    }

    public class WelbenoCoreExtensionsTests
    {
        /// <summary>
        /// Pack = 1 removes the padding after A, so the struct is 5 bytes, not 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Sample
        {
            public byte A;
            public int B;
        }

        [Fact]
        public void NumbersFallBackToTheDefault()
        {
            Assert.Equal(12, "12".ToInt());
            Assert.Equal(-1, "3000000000".ToInt(-1));
            Assert.Equal(0, ((object)null).ToInt());
            // A failed double parse falls back to double.MinValue, not 0.
            Assert.Equal(double.MinValue, "x".ToDouble());
            Assert.Equal(7m, "x".ToDecimal(7m));
            Assert.Equal("", ((object)null).ToStringNew());
        }

        [Fact]
        public void DatesFormatAndTheHourStampParses()
        {
            DateTime dt = new DateTime(2024, 3, 3, 14, 5, 6, 500);
            Assert.Equal("20240303", dt.ToDateFormat());
            Assert.Equal("20240303 14:05:06", dt.ToDateTimeFormat());
            Assert.Equal(new DateTime(2024, 3, 3), dt.GetStartTime());
            // The end of day is 23:59:59 with no milliseconds, even though dt has 500 ms.
            Assert.Equal(new DateTime(2024, 3, 3, 23, 59, 59), dt.GetEndTime());
            Assert.Equal(new DateTime(2024, 3, 3, 14, 0, 0), "20240303_14".ToDateTime());
            Assert.Throws<FormatException>(() => "20240303".ToDateTime());
            Assert.Throws<FormatException>(() => "notes".ToDateTime());
        }

        [Fact]
        public void IpCheckCountsFourPartsAndRangesThem()
        {
            Assert.True("192.168.1.10".CheckIPValidate());
            Assert.False("1..2.3.4".CheckIPValidate());
            Assert.False("1.x.3.4".CheckIPValidate());
            Assert.False("0.1.2.3".CheckIPValidate());
            Assert.False("1.2.3.256".CheckIPValidate());
            Assert.False("1.2.3".CheckIPValidate());
            Assert.False(" ".CheckIPValidate());
        }

        [Fact]
        public void BytesAndStructsConvert()
        {
            Assert.Equal("0A|FF", new byte[] { 0x0A, 0xFF }.ByteToString());
            byte[] bytes = new Sample { A = 1, B = 0x01020304 }.StructToBytes();
            // B is laid out least significant byte first (04 03 02 01), which assumes a
            // little-endian host.
            Assert.Equal(new byte[] { 1, 4, 3, 2, 1 }, bytes);
            Sample back = (Sample)bytes.BytesToStruct(typeof(Sample));
            Assert.Equal(0x01020304, back.B);
        }

        [Fact]
        public void ColoursPointsAndRectanglesParse()
        {
            // Both ';' and '|' separate the channels, and two parts are not enough.
            Assert.Equal(Color.FromArgb(255, 0, 128), "255;0|128".ToColor());
            Assert.Null("1,2".ToColor());
            Assert.Equal(new Point(3, 0), "3,x".ToPoint());
            Assert.Equal(Point.Empty, "1,2,3".ToPoint());
            // A negative width is kept as given, not normalised.
            Assert.Equal(new Rectangle(1, 2, -3, 4), "1,2,-3,4".ToRectangle());
            Assert.Equal(Rectangle.Empty, "1,2".ToRectangle());
        }
    }
}
