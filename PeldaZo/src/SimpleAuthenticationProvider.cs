/*
 * Creates salted, iterated password hashes. GenerateCredentials draws a 32-byte random salt and an
 * iteration count, packs them with the username and the SHA256 mode into AuthOptions, and hands
 * those options to GeneratePasswordHash. That method UTF-8 encodes the SecureString's characters,
 * XORs the result with the salt, and then hashes repeatedly, folding the salt into each round's
 * result.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security;
using PeldaZo.AutoTraq.DBO;

namespace PeldaZo
{
    class SimpleAuthenticationProvider
    {
        /// <summary>
        /// Returns true only when both outputs are set; a null password leaves both outputs null
        /// and returns false.
        /// </summary>
        public bool GenerateCredentials(string username, System.Security.SecureString password, bool requiresPasswordChange, out byte[] passwordHash, out AuthOptions authOptions)
        {
            Random rand = new Random();

            passwordHash = null;
            authOptions = null;

            if (password != null)
            {
                byte[] salt = new byte[32];
                RandomNumberGenerator rngProvider = RandomNumberGenerator.Create();
                rngProvider.GetBytes(salt);
                rngProvider.Dispose();

                // Next(1, 10) gives 1 to 9, so the iteration count runs from 1000 to 5000 in steps
                // of 500; e.g. a draw of 3 yields 2000.
                int iterations = 500 + rand.Next(1, 10) * 500;
                authOptions = new AuthOptions(username, iterations, "SHA256", salt, requiresPasswordChange);

                if (authOptions != null)
                {
                    passwordHash = GeneratePasswordHash(password, authOptions);
                }
            }

            return ((passwordHash != null) && (authOptions != null));
        }

        private byte[] GeneratePasswordHash(SecureString password, IAuthOptions authOptions)
        {
            HashAlgorithm hashSource = null;
            // Any unrecognised mode name falls through to SHA256, the same as an explicit SHA256.
            switch (authOptions.PasswordHashMode)
            {
                case "MD5":
                    hashSource = System.Security.Cryptography.MD5.Create();
                    break;
                case "SHA":
                case "SHA1":
                    hashSource = SHA1.Create();
                    break;
                case "SHA512":
                    hashSource = SHA512.Create();
                    break;
                case "SHA256":
                default:
                    hashSource = SHA256.Create();
                    break;
            }

            // Four bytes per character is enough room because one UTF-16 code unit encodes to at
            // most three UTF-8 bytes; the array is trimmed to cnt afterwards.
            byte[] startUni = new byte[password.Length * 4];
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // Copies the SecureString into unmanaged UTF-16; each code unit is rebuilt from
                // its two bytes and UTF-8 encoded on its own, and the finally zeroes and frees the
                // copy.
                unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(password);
                char[] oneChar = new char[1] { (char)0 };
                byte[] charBuffer = new byte[2];
                int cnt = 0;
                for (int i = 0; i < password.Length; i++)
                {
                    charBuffer[0] = System.Runtime.InteropServices.Marshal.ReadByte(unmanagedString, i * 2);
                    charBuffer[1] = System.Runtime.InteropServices.Marshal.ReadByte(unmanagedString, i * 2 + 1);
                    oneChar[0] = BitConverter.ToChar(charBuffer, 0);
                    byte[] tempChar = System.Text.Encoding.UTF8.GetBytes(oneChar);
                    for (int j = 0; j < tempChar.Length; j++)
                    {
                        startUni[cnt++] = tempChar[j];
                    }
                }

                byte[] trimBuffer = new byte[cnt];
                System.Array.Copy(startUni, 0, trimBuffer, 0, cnt);
                startUni = trimBuffer;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }

            byte[] salt = authOptions.PasswordHashSalt;
            // The buffer is as long as the longer of the two inputs; e.g. password "ab" with a
            // 32-byte salt gives 32 bytes, where the first two are 'a' and 'b' XOR salt and the
            // rest are plain salt bytes.
            byte[] startArray = new byte[Math.Max(salt.Length, startUni.Length)];

            for (int i = 0; i < startArray.Length; i++)
            {
                if (startUni.Length > i)
                {
                    startArray[i] = startUni[i];
                }

                if (salt.Length > i)
                {
                    startArray[i] ^= salt[i];
                }
            }

            // With an iteration count of zero or less the loop never runs, so null is returned.
            int cc = 0;
            byte[] currentHash = null;
            while (cc < authOptions.PasswordHashIterations)
            {
                currentHash = hashSource.ComputeHash(startArray);
                // startArray and currentHash refer to the same array, so the salt XOR below also
                // changes the value that is returned; with a 64-byte SHA512 hash only the first 32
                // bytes are XORed.
                startArray = currentHash;

                for (int i = 0; i < currentHash.Length; i++)
                {
                    if (salt.Length > i)
                    {
                        startArray[i] ^= salt[i];
                    }
                }

                ++cc;
            }
            hashSource.Dispose();

            return currentHash;
        }
    }
}
