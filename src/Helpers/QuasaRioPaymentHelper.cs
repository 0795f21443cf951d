/*
 * Provides payment helpers: DES encryption and decryption of strings, and MD5 signing of parameter
 * sets. Encrypt and Decode are inverses. Both split one key of at least 32 characters into an IV
 * part and a key part, and the ciphertext travels as URL-encoded Base64. Sign first flattens an
 * object or ExpandoObject into name/value pairs. The dictionary overload then orders those pairs,
 * appends the merchant key and hashes the result with GetMD5String.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace QuasaRio.Utility.Helpers
{
    public class QuasaRioPaymentHelper
    {

        public static string Encrypt(string EncryptString, string Key)
        {
            try
            {

                // Substring throws ArgumentOutOfRangeException when Key is shorter than 32
                // characters; characters after the 32nd are ignored.
                string IV = Key.Substring(0, 24); //IV向量，24位
                string strKey = Key.Substring(24, 8); //加密暗号，8位

                byte[] rgbKey = Encoding.UTF8.GetBytes(strKey);
                byte[] rgbIV = Encoding.UTF8.GetBytes(IV);
                byte[] inputByteArray = Encoding.UTF8.GetBytes(EncryptString);
                using DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                dCSP.Mode = CipherMode.CBC;
                dCSP.Padding = PaddingMode.PKCS7;
                using System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                using CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; without it mStream would be
                // missing the end of the ciphertext.
                cStream.FlushFinalBlock();
                // UrlEncode escapes the '+', '/' and '=' characters of Base64, so the result can
                // travel in a query string.
                return System.Web.HttpUtility.UrlEncode(Convert.ToBase64String(mStream.ToArray()), Encoding.UTF8);
            }
            catch
            {
                //密钥不足32位或加密出错时抛出，不把明文当密文返回
                throw;
            }
        }

        public static string Decode(string DecryptString, string Key)
        {
            try
            {

                // Reverses Encrypt in the opposite order: URL-decode first, then Base64-decode.
                DecryptString = System.Web.HttpUtility.UrlDecode(DecryptString, Encoding.UTF8);
                string IV = Key.Substring(0, 24); //IV向量，24位
                string strKey = Key.Substring(24, 8); //加密暗号，8位

                byte[] rgbKey = Encoding.UTF8.GetBytes(strKey);
                byte[] rgbIV = Encoding.UTF8.GetBytes(IV);
                // Text that is not valid Base64 makes FromBase64String throw a FormatException.
                byte[] inputByteArray = Convert.FromBase64String(DecryptString);
                using DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                dCSP.Mode = CipherMode.CBC;
                dCSP.Padding = PaddingMode.PKCS7;
                using System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                using CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // The PKCS7 padding is checked here, so a wrong key or altered ciphertext usually
                // raises a CryptographicException.
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                //密钥错误或密文无效时抛出，不把密文当明文返回
                throw;
            }
        }

        public static string Sign(Dictionary<string, object> ReturnValue, string MerchantKey)
        {
            List<string> List = new List<string>();
            foreach (string item in ReturnValue.Keys)
            {
                // The Sign entry itself and null values are left out, so an existing signature
                // never signs itself.
                if (item != "Sign" && ReturnValue[item] != null)
                {
                    Type ReturnValueType = ReturnValue[item].GetType();
                    // Values whose type code is Object, other than plain object, are
                    // JSON-serialized, as are enums; Newtonsoft writes an enum as its number by
                    // default. Strings, numbers and DateTime fall through to ToString.
                    if (((ReturnValueType != typeof(object) && Type.GetTypeCode(ReturnValueType) == TypeCode.Object) || ReturnValueType.BaseType == typeof(Enum)))
                    {
                        List.Add(item + "=" + JsonConvert.SerializeObject(ReturnValue[item]));
                    }
                    else if (!string.IsNullOrEmpty(ReturnValue[item].ToString()))
                    {
                        List.Add(item + "=" + ReturnValue[item].ToString());
                    }
                }


            }
            // The sort is ordinal over whole "name=value" strings, which keeps the order
            // independent of culture.
            List.Sort((x, y) => string.CompareOrdinal(x, y));
            // For example {b:2, a:"x", Sign:"y"} with key K hashes "a=x&b=2&Key=K"; an empty set
            // hashes "&Key=K". The result is 32 upper-case hex characters.
            return GetMD5String(string.Join("&", List) + "&Key=" + MerchantKey).ToUpper();
        }

        public static string Sign(object Model, string MerchantKey)
        {
            Dictionary<string, object> ReturnValue = new Dictionary<string, object>();

            // ExpandoObject is detected by type name and read as a dictionary; any other object is
            // read through its public properties.
            if (Model != null && Model.GetType().Name == "ExpandoObject")
            {
                System.Collections.Generic.IDictionary<string, object> Dynamic = Model as System.Collections.Generic.IDictionary<string, object>;
                foreach (string item in Dynamic.Keys)
                {
                    // The Contains guard keeps Add from throwing on a repeated name; the first
                    // value seen wins.
                    if (!ReturnValue.Keys.Contains(item))
                    {
                        ReturnValue.Add(item, Dynamic[item]);
                    }
                }
            }
            else if (Model != null)
            {
                foreach (var item in Model.GetType().GetProperties())
                {
                    if (!ReturnValue.Keys.Contains(item.Name))
                    {
                        ReturnValue.Add(item.Name, item.GetValue(Model));
                    }
                }
            }
            // A null model leaves the dictionary empty, so only the merchant key is signed.
            return Sign(ReturnValue, MerchantKey);

        }
        /// <summary>
        /// 获得MD5签名
        /// </summary>
        /// <param name="SignData"></param>
        /// <returns></returns>
        public static string GetMD5String(string SignData)
        {
            byte[] md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(SignData));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < md5.Length; i++)
            {
                // "x2" gives two lower-case hex digits per byte, so the 16-byte hash becomes 32
                // characters.
                sb.Append(md5[i].ToString("x2"));
            }
            return sb.ToString();
        }

    }
}
