// Stand-in for BlowFishCS, which no registry serves: Blowfish ECB from Portable.BouncyCastle, with the members the code calls.
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
    public class BlowFish
    {
        private readonly byte[] key;

        public BlowFish(byte[] key)
        {
            // Blowfish cycles its key, so a short key repeated up to the 4 bytes BouncyCastle asks for stays the same key.
            this.key = key;
            while (key.Length > 0 && this.key.Length < 4)
            {
                this.key = this.key.Concat(key).ToArray();
            }
        }

        public byte[] Encrypt_ECB(byte[] data)
        {
            return Process(true, data);
        }

        public byte[] Decrypt_ECB(byte[] data)
        {
            return Process(false, data);
        }

        public string Encrypt_ECB(string text)
        {
            return BitConverter.ToString(Encrypt_ECB(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        public string Decrypt_ECB(string hex)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return Encoding.UTF8.GetString(Decrypt_ECB(data)).TrimEnd('\0');
        }

        // Zero-pads the data to whole 8-byte blocks.
        private byte[] Process(bool encrypt, byte[] data)
        {
            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(key));
            byte[] result = new byte[(data.Length + 7) / 8 * 8];
            Array.Copy(data, result, data.Length);
            for (int i = 0; i < result.Length; i += 8)
            {
                engine.ProcessBlock(result, i, result, i);
            }
            return result;
        }
    }
}
