using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace InterfazCOT
{
    /// <summary>
    /// Helpers for Rijndael encryption. The string overloads of Encrypt and Decrypt must derive the
    /// key and IV identically, or text written by one cannot be read by the other.
    /// </summary>
    public class EncDec
    {

        private const string pwdCrypt = "PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Key must be a length Rijndael accepts (16, 24 or 32 bytes) and IV must match the 16-byte
        /// block size, or the assignments throw. Output is padded to whole blocks, so 20 input
        /// bytes give 32 output bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream to accept the encrypted bytes 
            MemoryStream ms = new MemoryStream();

            // Create a symmetric algorithm. 
            // We are going to use Rijndael because it is strong and
            // available on all platforms. 
            Rijndael alg = Rijndael.Create();

            // Now set the key and the IV. 
            // We need the IV (Initialization Vector) because
            // the algorithm is operating in its default 
            // mode called CBC (Cipher Block Chaining). 
            // The IV is XORed with the first block 
            // of the data before it is encrypted, and then each
            // encrypted block is XORed with the 
            // following block of plaintext. 
            // This is done to make encryption more secure. 

            // There is also a mode called ECB which does not need an IV,
            // but it is much less secure. 
            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream through which we are going to be
            // pumping our data.  
            // CryptoStreamMode.Write means that we are going to be
            // writing data to the stream and the output will be written
            // in the MemoryStream we have provided. 
            CryptoStream cs = new CryptoStream(ms,
               alg.CreateEncryptor(), CryptoStreamMode.Write);

            // Write the data and make it do the encryption 
            cs.Write(clearData, 0, clearData.Length);

            // Close the crypto stream (or do FlushFinalBlock). 
            // This will tell it that we have done our encryption and
            // there is no more data coming in, 
            // and it is now a good time to apply the padding and
            // finalize the encryption process. 
            cs.Close();

            // Now get the encrypted data from the MemoryStream. 
            // Some people make a mistake of using GetBuffer() here,
            // which is not the right way. 
            byte[] encryptedData = ms.ToArray();

            return encryptedData;
        }

        /// <summary>
        /// Key and IV come from the same password and salt as Decrypt(string), taken in the same
        /// order: 32 key bytes first, then 16 IV bytes. Changing the order or sizes makes stored
        /// text unreadable.
        /// </summary>
        public static string Encrypt(string clearText)
        {
            // First we need to turn the input string into a byte array. 
            // We presume that Encoding.Unicode is implemented as a default
            // encoding throughout this application. 
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(pwdCrypt,
               new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            // UTF-16 doubles the byte count, so "ab" becomes 4 bytes, then 16 after padding, then
            // 24 Base64 characters.
            return Convert.ToBase64String(Encrypt(clearBytes,
               pdb.GetBytes(32), pdb.GetBytes(16)));
        }

        /// <summary>
        /// Wrong key, wrong IV or corrupt input normally surfaces as a CryptographicException at
        /// cs.Close, when the padding is checked.
        /// </summary>
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream that is going to accept the
            // decrypted bytes 
            MemoryStream ms = new MemoryStream();

            // Create a symmetric algorithm.  
            // We are going to use Rijndael because it is strong and
            // available on all platforms. 
            Rijndael alg = Rijndael.Create();

            // Now set the key and the IV.  
            // We need the IV (Initialization Vector) because the algorithm
            // is operating in its default  
            // mode called CBC (Cipher Block Chaining).  
            // The IV is XORed with the first block  
            // of the data after it is decrypted, and then each decrypted 
            // block is XORed with the previous cipher block. This is done 
            // to make encryption more secure.  
            // There is also a mode called ECB which does not need an IV,
            // but it is much less secure. 
            alg.Key = Key;
            alg.IV = IV;

            // Create a CryptoStream through which we are going to be
            // pumping our data.  
            // CryptoStreamMode.Write means that we are going to be
            // writing data to the stream  
            // and the output will be written in the MemoryStream
            // we have provided. 
            CryptoStream cs = new CryptoStream(ms,
               alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Write the data and make it do the decryption 
            cs.Write(cipherData, 0, cipherData.Length);

            // Close the crypto stream (or do FlushFinalBlock).  
            // This will tell it that we have done our decryption 
            // and there is no more data coming in,  
            // and it is now a good time to remove the padding 
            // and finalize the decryption process. 
            cs.Close();

            // Now get the decrypted data from the MemoryStream.  
            // Some people make a mistake of using GetBuffer() here,
            // which is not the right way. 
            byte[] decryptedData = ms.ToArray();

            return decryptedData;
        }

        /// <summary>
        /// Input must be valid Base64 or FromBase64String throws a FormatException. The result is
        /// decoded as UTF-16 to match Encrypt(string).
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            // First we need to turn the input string into a byte array.
            // We presume that Encoding.Unicode is implemented as a
            // default encoding throughout this application  
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(pwdCrypt,
               new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00 });
            // This must stay in step with Encrypt(string): 32 bytes for the key first, then 16 for
            // the IV.
            byte[] decryptedData = Decrypt(cipherBytes,
               pdb.GetBytes(32), pdb.GetBytes(16));
            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }
    }
}
