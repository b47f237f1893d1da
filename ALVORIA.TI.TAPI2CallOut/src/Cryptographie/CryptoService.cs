/*
 * Encrypts and decrypts data with Rijndael, working on byte arrays, strings and files. The Key/IV
 * byte-array overloads do the core work: they write the data through a CryptoStream into a
 * MemoryStream. The password overloads first derive a 32-byte key and a 16-byte IV from the
 * password with PasswordDeriveBytes and a fixed salt, then call the core overloads. The string
 * overloads encode text as UTF-16 (Encoding.Unicode) and carry ciphertext as Base64, so
 * Decrypt(string,string) reverses only Encrypt(string,string). The file overloads use the same
 * derivation and stream 4096-byte chunks from one file into another.
 */
#region using
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
#endregion using

namespace ALVORIA.TI.TAPI2CallOut.Cryptographie
{
    #region class CryptoService
    /// <summary>
    /// Every working member is static and keeps no state, so creating an instance adds nothing.
    /// </summary>
    public class CryptoService
    {
	    #region ctors
	    public CryptoService()
	    {
	    }
	    #endregion ctors

        #region methods public
        /// <summary>
        /// Rijndael.Create defaults to a 128-bit block, CBC mode and PKCS7 padding. The IV must
        /// therefore be 16 bytes, and the key 16, 24 or 32 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV) 
        { 
            MemoryStream MemStream = new MemoryStream(); 
            Rijndael RijndaelAlg = Rijndael.Create(); 
            RijndaelAlg.Key = Key; 
            RijndaelAlg.IV = IV; 

            CryptoStream CryptStream = new CryptoStream(MemStream, 
                RijndaelAlg.CreateEncryptor(), CryptoStreamMode.Write); 
            CryptStream.Write(clearData, 0, clearData.Length); 
            // Closing the CryptoStream flushes the final padded block into MemStream.
            // MemoryStream.ToArray still works after the stream is closed, so the order here is
            // required.
            CryptStream.Close(); 
            byte[] EncryptedData = MemStream.ToArray(); 
            return EncryptedData; 
        } 

        public static string Encrypt(string clearText, string Password) 
        { 
            byte[] ClearBytes =System.Text.Encoding.Unicode.GetBytes(clearText); 
            // GetBytes continues one byte sequence per instance, so the first call yields the key
            // and the second yields the IV. Decrypting must request 32 and then 16 bytes in the
            // same order to get matching values.
            PasswordDeriveBytes PassPhrase = new PasswordDeriveBytes(Password, 
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 
                    0x08, 0x09, 0x0a, 0x0b, 0x0c }); 
            byte[] EncryptedData = Encrypt(ClearBytes, 
                PassPhrase.GetBytes(32), PassPhrase.GetBytes(16)); 
            // Base64 lets the binary ciphertext travel as a string; for example, 16 cipher bytes
            // become 24 characters.
            return Convert.ToBase64String(EncryptedData); 
        } 

        public static byte[] Encrypt(byte[] clearData, string Password) 
        { 
            PasswordDeriveBytes PassPhrase = new PasswordDeriveBytes(Password, 
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 
                    0x08, 0x09, 0x0a, 0x0b, 0x0c }); 
            return Encrypt(clearData, PassPhrase.GetBytes(32), PassPhrase.GetBytes(16)); 
        } 

        /// <summary>
        /// The output file is created or overwritten. Both FileStreams are disposed when the method
        /// ends, through the using declarations.
        /// </summary>
        public static void Encrypt(string fileIn, 
            string fileOut, string Password) 
        { 
            using FileStream fsIn = new FileStream(fileIn, 
                FileMode.Open, FileAccess.Read); 
            using FileStream fsEncrypted = new FileStream(fileOut, 
                FileMode.Create, FileAccess.Write); 
            PasswordDeriveBytes PassPhrase = new PasswordDeriveBytes(Password, 
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 
                    0x08, 0x09, 0x0a, 0x0b, 0x0c }); 
            Rijndael RijndaelAlg = Rijndael.Create(); 
            RijndaelAlg.Key = PassPhrase.GetBytes(32); 
            RijndaelAlg.IV = PassPhrase.GetBytes(16); 
            
            CryptoStream cryptostream = new CryptoStream(fsEncrypted, 
                RijndaelAlg.CreateEncryptor(), CryptoStreamMode.Write);
            int bufferLen = 4096; 
            byte[] buffer = new byte[bufferLen]; 
            int bytesRead; 
            // Read returns 0 only at the end of the file, so the last pass writes zero bytes. A
            // 10000-byte file reads 4096, 4096, 1808, then 0.
            do 
            { 
                bytesRead = fsIn.Read(buffer, 0, bufferLen); 
                cryptostream.Write(buffer, 0, bytesRead); 
            } while (bytesRead != 0); 

            // Close writes the final padded block to fsEncrypted; without it, the output ends
            // before the last block.
            cryptostream.Close(); 
            fsIn.Close(); 
        } 

        public static byte[] Decrypt(byte[] cipherData, 
            byte[] Key, byte[] IV) 
        { 
            MemoryStream ms = new MemoryStream(); 
            Rijndael alg = Rijndael.Create(); 

            alg.Key = Key; 
            alg.IV = IV; 
            CryptoStream cs = new CryptoStream(ms, 
                alg.CreateDecryptor(), CryptoStreamMode.Write); 
            cs.Write(cipherData, 0, cipherData.Length); 
            // Close strips the padding. With a wrong key or IV, it usually throws a
            // CryptographicException about invalid padding.
            cs.Close(); 
            byte[] decryptedData = ms.ToArray(); 
            return decryptedData; 
        } 

        public static string Decrypt(string cipherText, string Password) 
        { 
            // Throws FormatException if cipherText is not valid Base64.
            byte[] cipherBytes = Convert.FromBase64String(cipherText); 
            PasswordDeriveBytes pdb = 
                new PasswordDeriveBytes(Password, new byte[] 
                {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c}); 
            byte[] decryptedData = Decrypt(cipherBytes, 
                pdb.GetBytes(32), pdb.GetBytes(16)); 
            // Decodes as UTF-16 to match the Encoding.Unicode used in Encrypt(string,string).
            return System.Text.Encoding.Unicode.GetString(decryptedData); 
        } 

        public static byte[] Decrypt(byte[] cipherData, 
            string Password) 
        { 
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] 
                { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c }); 
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16)); 
        } 

        /// <summary>
        /// Mirrors the file Encrypt: the same salt and the same key-then-IV order, with a decryptor
        /// in place of the encryptor.
        /// </summary>
        public static void Decrypt(string fileIn, 
            string fileOut, string Password) 
        { 
            using FileStream fsIn = new FileStream(fileIn, 
                FileMode.Open, FileAccess.Read); 
            using FileStream fsDecrypted = new FileStream(fileOut, 
                FileMode.Create, FileAccess.Write); 
            PasswordDeriveBytes PassPhrase = new PasswordDeriveBytes(Password, new byte[] 
                { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c }); 
            Rijndael RijndaelAlg = Rijndael.Create(); 
            RijndaelAlg.Key = PassPhrase.GetBytes(32); 
            RijndaelAlg.IV = PassPhrase.GetBytes(16); 
            CryptoStream cryptostream = new CryptoStream(fsDecrypted, 
                RijndaelAlg.CreateDecryptor(), CryptoStreamMode.Write); 
            int bufferLen = 4096; 
            byte[] buffer = new byte[bufferLen]; 
            int bytesRead; 
            do 
            { 
                bytesRead = fsIn.Read(buffer, 0, bufferLen); 
                cryptostream.Write(buffer, 0, bytesRead); 
            } while (bytesRead != 0); 

            cryptostream.Close(); 
            fsIn.Close(); 
        } 
        #endregion methods public
    }
    #endregion class CryptoService
}
