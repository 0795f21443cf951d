/*
 * Encrypts and decrypts strings and byte arrays with DES, reusing one algorithm instance whose key
 * and IV are rebuilt from the public Key and IV strings on every call. Each public method runs
 * GetLegalKey and GetLegalIV, then pushes the data through a CryptoStream over a MemoryStream. The
 * string pair carries UTF-8 text and Base64 ciphertext, while the byte pair carries raw bytes.
 * Each pair reads back only its own output made with the same Key and IV.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuasaRio.Utility.Helpers
{
    /// <summary>
    /// DES 加密/解密類。
    /// </summary>
    public class DESHelper
    {
        #region ========加密========

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA5351:不要使用已毀損的加密演算法")]
        private DES mydes;
        public DESHelper()
        {
            mydes = new DESCryptoServiceProvider();
            Key = "PLACEHOLDER_KEY";
            IV = "PLACEHOLDER_IV";
        }

        public DESHelper(string key, string iv)
        {
            mydes = new DESCryptoServiceProvider();
            Key = key;
            IV = iv;
        }

        /// <summary>
        /// 密鑰
        /// </summary>
        public string Key;
        /// <summary>
        /// 初始化向量
        /// </summary>
        public string IV;

        /// <summary>
        /// 獲得密鑰
        /// </summary>
        /// <returns>密鑰</returns>
        private byte[] GetLegalKey()
        {
            // GenerateKey is called only to learn the required length, which is 8 bytes for DES;
            // the random key it sets is replaced when the caller assigns the result. The text is
            // cut or space-padded to that length, so "abc" becomes "abc" plus five spaces and
            // "abcdefghij" becomes "abcdefgh". Keys that differ only after the eighth character,
            // or only by trailing spaces, therefore act the same.
            string sTemp = Key;
            mydes.GenerateKey();
            int intLength = mydes.Key.Length;
            if (sTemp.Length > intLength)
                sTemp = sTemp.Substring(0, intLength);
            else if (sTemp.Length < intLength)
                sTemp = sTemp.PadRight(intLength, ' ');
            return Encoding.ASCII.GetBytes(sTemp);
        }

        /// <summary>
        /// 獲得初始化向量IV
        /// </summary>
        /// <returns>初始化向量IV</returns>
        private byte[] GetLegalIV()
        {
            // The IV string is cut or padded to the IV length in the same way GetLegalKey fits the
            // key.
            string sTemp = IV;
            mydes.GenerateIV();
            int intLength = mydes.IV.Length;
            if (sTemp.Length > intLength)
                sTemp = sTemp.Substring(0, intLength);
            else if (sTemp.Length < intLength)
                sTemp = sTemp.PadRight(intLength, ' ');
            return Encoding.ASCII.GetBytes(sTemp);
        }

        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="Source">待加密的串</param>
        /// <returns>= 經過加密的串 = <returns>
        public string Encrypt(string Source)
        {
            byte[] bytIn = Encoding.UTF8.GetBytes(Source);
            MemoryStream ms = new MemoryStream();
            mydes.Key = GetLegalKey();
            mydes.IV = GetLegalIV();
            ICryptoTransform encrypto = mydes.CreateEncryptor();
            CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);
            cs.Write(bytIn, 0, bytIn.Length);
            // FlushFinalBlock writes the padded final block, and without it the output would be
            // cut short. With the default PKCS7 padding, 5 input bytes give 8 output bytes (12
            // Base64 characters), and 8 input bytes give 16.
            cs.FlushFinalBlock();
            ms.Close();
            return System.Convert.ToBase64String(ms.ToArray());
        }
        #endregion

        #region ========解密========

        /// <summary>
        /// 解密方法
        /// </summary>
        /// <param name="Source">待解密的串</param>
        /// <returns>= 經過解密的串 = </returns>
        public string Decrypt(string source)
        {
            // Null or empty input returns an empty string. Any other text must be valid Base64, or
            // FromBase64String throws.
            if (string.IsNullOrEmpty(source)) return "";
            byte[] bytIn = System.Convert.FromBase64String(source);
            MemoryStream ms = new MemoryStream(bytIn, 0, bytIn.Length);
            mydes.Key = GetLegalKey();
            mydes.IV = GetLegalIV();
            ICryptoTransform decrypto = mydes.CreateDecryptor();
            CryptoStream cs = new CryptoStream(ms, decrypto, CryptoStreamMode.Read);
            // StreamReader decodes as UTF-8 by default, matching Encrypt(string). A Key or IV
            // different from the one used to encrypt generally makes this read throw on bad
            // padding or return garbled text.
            StreamReader sr = new StreamReader(cs);
            string Value = sr.ReadToEnd();
            sr.Close();

            return Value;
        }

        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="Source">待加密的串</param>
        /// <returns>= 經過加密的串 = <returns>
        public byte[] Encrypt(byte[] Source)
        {
            // Same steps as Encrypt(string), without text encoding or Base64. A null Source throws
            // when its Length is read.
            byte[] bytIn = Source;
            MemoryStream ms = new MemoryStream();
            mydes.Key = GetLegalKey();
            mydes.IV = GetLegalIV();
            ICryptoTransform encrypto = mydes.CreateEncryptor();
            CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);
            cs.Write(bytIn, 0, bytIn.Length);
            cs.FlushFinalBlock();
            ms.Close();
            return ms.ToArray();
        }
        /// <summary>
        /// Reads back only the raw output of Encrypt(byte[]) made under the same Key and IV, and a
        /// null Source throws.
        /// </summary>
        public byte[] Decrypt(byte[] Source)
        {
            byte[] bytIn = Source;
            MemoryStream ms = new MemoryStream(bytIn, 0, bytIn.Length);
            mydes.Key = GetLegalKey();
            mydes.IV = GetLegalIV();
            ICryptoTransform decrypto = mydes.CreateDecryptor();
            CryptoStream cs = new CryptoStream(ms, decrypto, CryptoStreamMode.Read);
            //按字节读出，不经文本转换，非文本数据也能原样还原
            MemoryStream output = new MemoryStream();
            cs.CopyTo(output);
            cs.Close();
            return output.ToArray();
        }

        #endregion
    }
}
