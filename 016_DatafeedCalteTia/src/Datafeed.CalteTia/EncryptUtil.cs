using System;
using System.Collections.Generic;
using System.Text;

namespace DataFeed {
    public static class EncryptUtil {
        /// <summary>
        /// The key repeats over the content: with a 2-byte key, content byte 2 is XORed with key[0]
        /// again. A null key or a null content returns the same content reference unchanged. An
        /// empty key with non-empty content throws on the modulo by zero.
        /// </summary>
        public static byte[] XorEncrypt(byte[] key, byte[] content) {
            List<byte> result = new List<byte>();
            if (key != null && content != null) {
                int keyPos;
                byte newByte;
                for (int i = 0; i < content.Length; i++) {
                    keyPos = (i % key.Length);
                    newByte = (byte)(content[i] ^ key[keyPos]);
                    result.Add(newByte);
                }
                return result.ToArray();
            }
            return content;
        }
        /// <summary>
        /// XOR is its own inverse, so decrypting runs the same operation with the same key.
        /// </summary>
        public static byte[] XorDecrypt(byte[] key, byte[] content) {
            return XorEncrypt(key, content);
        }
        /// <summary>
        /// Null input gives an empty string here, while StringToBytes returns null for null input.
        /// </summary>
        public static string BytesToString(byte[] data) {
            string str = "";
            if (data != null) {
                var encode = System.Text.Encoding.GetEncoding(950);
                if (encode != null) {
                    str = encode.GetString(data);
                }
            }
            return str;
        }
        public static byte[] StringToBytes(string value) {
            byte[] data = null;
            if (value != null) {
                var encode = System.Text.Encoding.GetEncoding(950);
                if (encode != null) {
                    data = encode.GetBytes(value);
                }
            }
            return data;
        }

        /// <summary>
        /// If the XOR or the encoding throws, the exception is logged and result stays empty.
        /// </summary>
        public static bool XorToBase64String(byte[] value, byte[] key, out string result) {
            result = string.Empty;
            bool ret = false;
            try {
                byte[] act = XorEncrypt(key, value);
                result = Convert.ToBase64String(act);
            }
            catch (Exception ex) {
                Log.Write(ex);
                return ret;
            }
            return ret;
        }

    }
}
