/*
 * Decrypts an embedded byte array into a UTF-8 string with Rijndael in CBC mode, using a 256-bit
 * key and a 128-bit block.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;


public struct StringDecryptor
{
    internal static string DecryptString(byte[] dt, byte[] s, byte[] pt)
    {
        byte[] rt = null;

        using (MemoryStream l = new MemoryStream())
        {
            using (RijndaelManaged pa = new RijndaelManaged())
            {
                pa.KeySize = 256;
                pa.BlockSize = 128;
                Rfc2898DeriveBytes pbd = new Rfc2898DeriveBytes(pt, s, 1000);
                // Key and IV come from one PBKDF2 stream at 1000 iterations: the first 32 bytes
                // are the key and the next 16 the IV.
                pa.Key = pbd.GetBytes(pa.KeySize / 8);
                pa.IV = pbd.GetBytes(pa.BlockSize / 8);
                pa.Mode = CipherMode.CBC;
                using (CryptoStream cs = new CryptoStream(l, pa.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(dt, 0, dt.Length);
                    cs.Close();
                }
                rt = l.ToArray();
                pbd.Dispose();
            }
        }
        return Encoding.UTF8.GetString(rt);
    }
}
