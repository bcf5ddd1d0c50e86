/*
 * Stores and reads a license string encrypted with Blowfish in ECB mode, keyed by the MD5 string
 * of the local disk serial number, so a different disk yields a different key. The registry pair
 * and the main.lic file pair follow the same steps: encrypt, Base64-encode the UTF-8 bytes of the
 * ciphertext string, then store. Reading reverses those steps. GetLicenseSettings decrypts the
 * file copy, parses it into settings and turns any failure into null.
 */
using System;
using System.Text;
using LicenseServer.Cryptography;
using BlowFishCS;
using LicenseManager;
using LicenseServer.Hardware;
using System.IO;
using LicenseServer;

namespace LicenseServer.HTTPServer
{
    public class LicenseManager
    {
        public string GetLicenseName()
        {
            byte[] rawKey = Convert.FromBase64String(ClientSample.RegistryUtils.Read("SOFTWARE\\GALVOTO\\LicenseServer", "HASH"));
            string hash = Encoding.Default.GetString(rawKey);

            // The key must be derived the same way on write and read, or decryption of the stored
            // value will not recover the original text.
            string serialNumber = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());

            BlowFish cipher = new BlowFish(Encoding.UTF8.GetBytes(serialNumber));
            string details = cipher.Decrypt_ECB(hash);
            return details;
        }

        public void SetLicenseName(string licenseName)
        {
            string serialNumber = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());

            BlowFish cipher = new BlowFish(Encoding.UTF8.GetBytes(serialNumber));
            string hash = Convert.ToBase64String(Encoding.UTF8.GetBytes(cipher.Encrypt_ECB(licenseName)));
            ClientSample.RegistryUtils.Write("SOFTWARE\\GALVOTO\\LicenseServer", "HASH", hash);
        }

        public string GetLicenseNameFromFile()
        {
            byte[] rawKey = Convert.FromBase64String(File.ReadAllText(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + "\\license\\main.lic"));

            string serialNumber = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());

            BlowFish cipher = new BlowFish(Encoding.UTF8.GetBytes(serialNumber));
            string details = cipher.Decrypt_ECB(Encoding.ASCII.GetString(rawKey));
            return details;
        }

        public void SetLicenseNameToFile(string licenseName)
        {
            // Replaces every "utf-16" substring with "utf-8" in the text before it is encrypted,
            // so the stored copy carries the changed label.
            licenseName = licenseName.Replace("utf-16", "utf-8");
            string serialNumber = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());

            BlowFish cipher = new BlowFish(Encoding.UTF8.GetBytes(serialNumber));
            string hash = Convert.ToBase64String(Encoding.UTF8.GetBytes(cipher.Encrypt_ECB(licenseName)));
            File.WriteAllText(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + "\\license\\main.lic", hash);
        }

        public static global::LicenseManager.LicenseSettings GetLicenseSettings()
        {
            try
            {

                byte[] rawKey = Convert.FromBase64String(File.ReadAllText(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + "\\license\\main.lic"));

                string serialNumber = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());

                BlowFish cipher = new BlowFish(Encoding.UTF8.GetBytes(serialNumber));
                string details = cipher.Decrypt_ECB(Encoding.UTF8.GetString(rawKey));

                global::LicenseManager.LicenseSettings settings = global::LicenseManager.LicenseSettings.LoadFromString(details);
                return settings;
            }
            catch (Exception)
            {
                // A missing file, invalid Base64, a failed decryption or a parse error all end
                // here, so callers must handle a null result.
                return null;
            }
        }
    }
}
