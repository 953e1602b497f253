/*
 * Builds a random text of the requested length from the 62 ASCII letters and digits. Each
 * character is picked by reducing four bytes from a cryptographic generator modulo the alphabet
 * size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Welbeno
{
    public class PublicHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRandomChar(int lengthCount)
        {

            string randomString = "";
            //minchar
            int minChar = 97;
            //maxchar
            char maxChar = 'z';
            // The alphabet is filled in order a–z, A–Z, then 0–9, so indices 0–25 are lowercase,
            // 26–51 uppercase and 52–61 digits.
            List<char> chars = new List<char>();
            while (minChar <= maxChar)
            {
                chars.Add((char)minChar);
                minChar++;
            }
            //minchar
            minChar = 65;
            //maxchar
            maxChar = 'Z';
            while (minChar <= maxChar)
            {
                chars.Add((char)minChar);
                minChar++;
            }
            //minchar
            minChar = 48;
            //maxchar
            maxChar = '9';
            while (minChar <= maxChar)
            {
                chars.Add((char)minChar);
                minChar++;
            }
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];
                // One character is appended per pass, counting lengthCount down to zero.
                while (lengthCount > 0)
                {
                    rng.GetBytes(buffer);
                    // For example, a drawn value of 100 gives index 100 % 62 = 38, which is 'M'.
                    int iIndex = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Count);
                    randomString += chars[iIndex].ToString();
                    lengthCount--;
                }
            }
            randomString = randomString.PadLeft(lengthCount, '0');
            return randomString;
        }
    }
}
