/*
 * Keeps license data encrypted on disk and decrypts per-license files into license objects for one
 * requested module. A settings payload is BlowFish-encrypted in ECB mode with a key derived by
 * MD5.MD5Encode from the local disk serial number, so it only decrypts on the disk that wrote it.
 * SetLicenseNameToFile writes that payload to license\main.lic, and GetLicenseNameFromFile and
 * GetLicenseSettings read it back. GetLicense resolves a file name inside the license folder and
 * tries two keys. It base64-decodes, decrypts, inflates and parses the XML, then builds a
 * VirtualLicenseClass limited to the module. GetShortLicense flattens that result to a single
 * module.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using System.Xml;

using System.Runtime.Serialization.Json;
using BlowFishCS;
using LicenseServer.HTTPServer;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using LicenseServer.Cryptography;
using LicenseServer;
using LicenseServer.Hardware;
using LicenseServer.License;
using LicenseServer.Exceptions;

namespace LicenseServer.HTTPServer
{
    public class ProxySettings
    {
        /// <summary>
        /// Proxy address and credentials taken from the root element of settings.xml. All three
        /// stay null when GetProxySettings cannot read them.
        /// </summary>
        public string IP;
        public string Username;
        public string Password;
    }

    public class LicenseManager
    {

        /// <summary>
        /// DecryptFile sets this to false before each attempt and on any exception, and to true
        /// only after the file both decrypted and inflated. EncryptString also clears it when it
        /// fails.
        /// </summary>
        public bool LicenseKeyCorrect;
        public string LicenseName;

        /// <summary>
        /// Reverse of SetLicenseName: base64-decodes the registry HASH value back to cipher text
        /// and decrypts it with the disk-derived key. If the value is absent,
        /// Convert.FromBase64String receives null and throws.
        /// </summary>
        public static string GetLicenseName()
        {
            byte[] data = Convert.FromBase64String(ClientSample.RegistryUtils.Read(@"SOFTWARE\GALVOTO\LicenseServer", "HASH"));
            string hash = System.Text.Encoding.Default.GetString(data);
            string key = MD5.MD5Encode(LicenseServer.Hardware.DiskUtils.GetDiskSerialNumber());
            BlowFish blowFish = new BlowFish(Encoding.UTF8.GetBytes(key));
            string str = blowFish.Decrypt_ECB(hash);
            return str;
        }

        /// <summary>
        /// Produces the key tried first for license XML files: the MD5.MD5Encode digest of the
        /// licenseName stored in main.lic. Exceptions from reading or decrypting main.lic are not
        /// caught here. The second log line records only whether the digest is empty, never its
        /// value.
        /// </summary>
        public static string GetLicenseNameMd5()
        {
            string licensename = GetLicenseNameFromFile();
            string licensenameMD5 = MD5.MD5Encode(licensename);
            GALVOTOConfigurator.Class_Log.Instance.Debug("GetLicenseNameMd5->licensename->" + licensename);
            GALVOTOConfigurator.Class_Log.Instance.Debug("GetLicenseNameMd5->licensenameMD5->" + (string.IsNullOrEmpty(licensenameMD5) ? "empty" : "set"));
            return licensenameMD5;
        }

        public void SetLicenseName(string licenseName)
        {
            // The key text is the digest of the disk serial, so the stored value is tied to this
            // machine's disk.
            string key = MD5.MD5Encode(LicenseServer.Hardware.DiskUtils.GetDiskSerialNumber());
            BlowFish blowFish = new BlowFish(System.Text.Encoding.UTF8.GetBytes(key));

            // Encrypt_ECB returns a string here, which is UTF-8 encoded and base64-encoded so the
            // registry holds plain ASCII text.
            var str64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(blowFish.Encrypt_ECB(licenseName)));
            // CreateSubKey under HKEY_LOCAL_MACHINE needs write access to that hive, normally
            // administrator rights.
            ClientSample.RegistryUtils.Write(@"SOFTWARE\GALVOTO\LicenseServer", "HASH", str64);
        }

        public void SetLicenseNameToFile(string licenseName)
        {
            // Every "utf-16" in the text becomes "utf-8" before encryption. This rewrites an XML
            // declaration's encoding attribute if the payload carries one.
            licenseName = licenseName.Replace("utf-16", "utf-8");
            string serialNumber = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());

            BlowFish cipher = new BlowFish(Encoding.UTF8.GetBytes(serialNumber));
            string hash = Convert.ToBase64String(Encoding.UTF8.GetBytes(cipher.Encrypt_ECB(licenseName)));
            // The license folder must already exist, otherwise File.WriteAllText throws
            // DirectoryNotFoundException. Any existing main.lic is overwritten.
            File.WriteAllText(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + "\\license\\main.lic", hash);
        }

        /// <summary>
        /// Mirrors SetLicenseNameToFile. The file text is base64-decoded, the bytes are read back
        /// as UTF-8 to recover the cipher string, and the string is decrypted with the disk-derived
        /// key. The result is parsed by LicenseSettings.LoadFromString. A missing file throws
        /// FileNotFoundException, and nothing here catches it.
        /// </summary>
        public static string GetLicenseNameFromFile()
        {
            byte[] data = Convert.FromBase64String(File.ReadAllText(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + @"\license\main.lic"));
            string key = MD5.MD5Encode(LicenseServer.Hardware.DiskUtils.GetDiskSerialNumber());
            BlowFish blowFish = new BlowFish(System.Text.Encoding.UTF8.GetBytes(key));
            string str = blowFish.Decrypt_ECB(System.Text.Encoding.UTF8.GetString(data));

            var settings = global::LicenseManager.LicenseSettings.LoadFromString(str);
            return settings.licenseName;
        }


        /// <summary>
        /// Follows the same decryption path as GetLicenseNameFromFile but returns the whole
        /// settings object. DatabaseProvider takes its pms type, connection string and resort from
        /// here.
        /// </summary>
        public static global::LicenseManager.LicenseSettings GetLicenseSettings()
        {
            byte[] data = Convert.FromBase64String(File.ReadAllText(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + @"\license\main.lic"));
            string key = MD5.MD5Encode(LicenseServer.Hardware.DiskUtils.GetDiskSerialNumber());
            BlowFish blowFish = new BlowFish(System.Text.Encoding.UTF8.GetBytes(key));
            string str = blowFish.Decrypt_ECB(System.Text.Encoding.ASCII.GetString(data));

            var settings = global::LicenseManager.LicenseSettings.LoadFromString(str);
            return settings;
        }







        public static ProxySettings GetProxySettings()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities
                // referenced by settings.xml.
                xml.XmlResolver = null;
                xml.Load(LicenseServer.Hardware.DiskUtils.GetCurrentDirectory() + @"\settings.xml");

                // ChildNodes[1] assumes node 0 is the XML declaration and node 1 is the root
                // element. A missing attribute yields null, and .Value then throws, which the
                // catch turns into an empty ProxySettings.
                return new ProxySettings()
                {
                    IP = xml.ChildNodes[1].Attributes["proxy"].Value,
                    Username = xml.ChildNodes[1].Attributes["proxy_username"].Value,
                    Password = xml.ChildNodes[1].Attributes["proxy_password"].Value
                };
            }
            catch (Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug(string.Format("GetServerPortGetServerPort->error->{0}", ex.Message));
                return new ProxySettings();
            }
        }

        /// <summary>
        /// DeflateStream reads raw deflate data, so the decrypted bytes must carry no zlib header.
        /// StreamReader decodes the inflated bytes as UTF-8 unless a byte order mark says
        /// otherwise.
        /// </summary>
        private static string ZLibDecompress(byte[] data)
        {
            using (MemoryStream compressedms = new MemoryStream(data, 0, data.Length))
            {
                using (System.IO.Compression.DeflateStream gzipStream = new System.IO.Compression.DeflateStream
                    (compressedms, System.IO.Compression.CompressionMode.Decompress))
                {
                    StreamReader reader = new StreamReader(gzipStream);
                    return reader.ReadToEnd();
                }
            }
        }


        public static byte[] Compress(Stream input)
        {
            using (var compressStream = new MemoryStream())
            using (var compressor = new System.IO.Compression.DeflateStream(compressStream, System.IO.Compression.CompressionMode.Compress))
            {
                input.CopyTo(compressor);
                // Closing the compressor flushes the final deflate block into compressStream.
                // ToArray still works on a closed MemoryStream, so the returned bytes are
                // complete.
                compressor.Close();
                return compressStream.ToArray();
            }
        }


        private static byte[] ZLibCompress(byte[] data)
        {
            // Wraps the array in a stream for Compress. The result is raw deflate, the format
            // ZLibDecompress reads back.
            return Compress(new MemoryStream(data, 0, data.Length));
        }



        /// <summary>
        /// Pipeline: base64 text, then BlowFish decryption of the bytes, then inflation. Any
        /// failure along the way is swallowed and an empty string is returned. A missing file also
        /// gives an empty string. An empty result is how GetLicenseXml detects that this key did
        /// not work.
        /// </summary>
        private string DecryptFile(string key, string filename)
        {
            LicenseKeyCorrect = false;
            if (File.Exists(filename))
            {
                try
                {
                    BlowFish blowFish = new BlowFish(System.Text.Encoding.UTF8.GetBytes(key));

                    byte[] data = Convert.FromBase64String(File.ReadAllText(filename));
                    byte[] ddata = blowFish.Decrypt_ECB(data);

                    string s = ZLibDecompress(ddata);
                    LicenseKeyCorrect = true;
                    return s;
                }
                catch (Exception)
                {
                    LicenseKeyCorrect = false;
                }
            }

            return "";
        }

        /// <summary>
        /// ASCII encoding turns every non-ASCII character into '?'. The bytes are encrypted and
        /// base64-encoded without compression, unlike the files DecryptFile reads. On failure an
        /// empty string is returned.
        /// </summary>
        private string EncryptString(string key, string str)
        {
            try
            {
                BlowFish blowFish = new BlowFish(System.Text.Encoding.UTF8.GetBytes(key));
                byte[] ddata = System.Text.Encoding.ASCII.GetBytes(str);
                string text = Convert.ToBase64String(blowFish.Encrypt_ECB(ddata));
                return text;
            }
            catch (Exception)
            {
                LicenseKeyCorrect = false;
            }
            return "";
        }

        private XmlDocument GetLicenseXml(string key, string filename)
        {
            if (File.Exists(filename))
            {
                string str = DecryptFile(key, filename);
                // An empty string means the file was missing or could not be decrypted or
                // inflated. Both cases return null so the caller can try another key.
                if (str.Length > 0)
                {
                    XmlDocument doc = new XmlDataDocument();
                    doc.XmlResolver = null;
                    // NUL characters are removed first, because XML does not allow them and
                    // LoadXml would reject the text. A malformed document still throws
                    // XmlException, which is not caught.
                    doc.LoadXml(str.Replace("\0", ""));
                    return doc;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds &lt;current dir&gt;\license\&lt;name&gt;.lic and checks that it resolves directly
        /// inside the license folder. The comparison ignores case and trailing backslashes. "demo"
        /// passes. "..\settings" resolves to &lt;current dir&gt;\settings.lic, whose folder
        /// differs, so it throws FileNotFoundException. "sub\x" resolves into license\sub and is
        /// rejected the same way. The file's existence is not checked here.
        /// </summary>
        public static string GetLicenseFileFullName(string licenseFileName)
        {
            string currentDirectory = DiskUtils.GetCurrentDirectory();
            string fileName = string.Format(@"{0}\license\{1}.lic", currentDirectory, licenseFileName);
            string licenseDirectory = Path.GetFullPath(currentDirectory + @"\license").TrimEnd('\\');
            string fileDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (fileDirectory == null || !string.Equals(fileDirectory.TrimEnd('\\'), licenseDirectory, StringComparison.OrdinalIgnoreCase))
            {
                throw new FileNotFoundException("License file not found", licenseFileName);
            }
            return fileName;
        }


        public XmlDocument GetLicenseXml(string licenseFileName)
        {
            string filename = GetLicenseFileFullName(licenseFileName);
            // First attempt uses the digest of the stored license name. The fallback uses the raw
            // disk serial text. The method returns null when neither key decrypts and inflates the
            // file.
            string key = GetLicenseNameMd5();
            XmlDocument xml = GetLicenseXml(key, filename);
            if (xml == null)
            {
                xml = GetLicenseXml(DiskUtils.GetDiskSerialNumber(), filename);
            }

            return xml;
        }



        /// <summary>
        /// Получает дату валидности модуля на выбранной системе, если не находит модуль - возвращает 1900.01.01
        /// </summary>
        /// <param name="systemClass">выбранная система</param>
        /// <param name="modulename">модуль</param>
        /// <returns></returns>
        private DateTime GetModuleValidTill(VirtualSystemClass systemClass, string modulename)
        {
            foreach (var module in systemClass.modules)
            {
                if (module.name == modulename)
                {
                    // Only the first module with an exactly equal name counts. validTill must
                    // match dd.MM.yyyy exactly, or ParseExact throws FormatException.
                    return DateTime.ParseExact(module.validTill, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return new DateTime(1900, 1, 1);
        }

        private void FilterSystemsByValidDate(VirtualLicenseClass licenseClass, string modulename)
        {
            if (licenseClass.systems.Count > 1)
            {
                for (int i = 1; i < licenseClass.systems.Count; i++)
                {
                    if (GetModuleValidTill(licenseClass.systems[i], modulename) > GetModuleValidTill(licenseClass.systems[i - 1], modulename))
                    {
                        licenseClass.systems.Remove(licenseClass.systems[i - 1]);
                    }
                    else
                    {
                        licenseClass.systems.Remove(licenseClass.systems[i]);
                    }
                }
            }

        }

        /// <summary>
        /// Copies the header fields from the root element, then adds one VirtualSystemClass per
        /// child of SYSTEMS. A system holds only modules whose NAME equals modulename exactly
        /// (case-sensitive), together with their child item names. A system is added even when it
        /// has no such module.
        /// </summary>
        private VirtualLicenseClass LicenseClassFromXml(XmlDocument document, string modulename)
        {
            bool flag = false;
            var licenseClass = new VirtualLicenseClass();
            licenseClass.name = document.ChildNodes[1]["NAME"].InnerText;
            licenseClass.issuedBy = document.ChildNodes[1]["ISSUED_BY"].InnerText;
            licenseClass.principal = document.ChildNodes[1]["PRINCIPAL"].InnerText;
            licenseClass.issuedDate = document.ChildNodes[1]["ISSUED_DATE"].InnerText;
            string roomNumbers = document.ChildNodes[1]["ROOM_NUMBERS"].InnerText.Replace("\u00A0", "");
            licenseClass.roomNumbers = Convert.ToInt32(roomNumbers);

            foreach (XmlNode systemNode in document.ChildNodes[1]["SYSTEMS"])
            {
                var system = new VirtualSystemClass();
                system.name = systemNode.Attributes["NAME"].Value;
                foreach (XmlNode moduleNode in systemNode["MODULES"])
                {
                    if (moduleNode.Attributes["NAME"].Value == modulename)
                    {
                        // Records that at least one system carries the module. Without a match the
                        // method returns null instead of a license.
                        flag = true;
                        var module = new VirtualSystemModuleClass();
                        module.name = moduleNode.Attributes["NAME"].Value;
                        module.validTill = moduleNode.Attributes["VALID_TILL"].Value;
                        module.graceTill = moduleNode.Attributes["GRACE_TILL"].Value;
                        system.modules.Add(module);

                        foreach (XmlNode childItem in moduleNode.ChildNodes)
                        {
                            var item = new VirtuaModuleItemClass();
                            item.name = childItem.Attributes["NAME"].Value;
                            module.items.Add(item);
                        }
                    }
                }

                licenseClass.systems.Add(system);
            }

            // Systems are added one per SYSTEMS child, so this throws only when SYSTEMS has no
            // children.
            if (licenseClass.systems.Count == 0)
            {
                throw new ModuleNotFoundException();
            }


            if (flag == false)
            {
                return null;
            }

            return licenseClass;
        }


        /// <summary>
        /// Copies the header and then takes validTill, graceTill and items from the first module,
        /// in system order, whose name matches ignoring case and whose validTill is non-empty. With
        /// no match, the header alone is returned with the validity fields left unset.
        /// </summary>
        public static VirtualShortLicenseClass GetShortLicense(VirtualLicenseClass licenseClass, string moduleName)
        {
            VirtualShortLicenseClass shortLicense = new VirtualShortLicenseClass();

            shortLicense.name = licenseClass.name;
            shortLicense.issuedBy = licenseClass.issuedBy;
            shortLicense.principal = licenseClass.principal;
            shortLicense.issuedDate = licenseClass.issuedDate;
            shortLicense.roomNumbers = licenseClass.roomNumbers;

            //--Ищем в системах нужный модуль
            foreach (var system in licenseClass.systems)
            {
                foreach (var module in system.modules)
                {
                    if (module.name.ToUpper() == moduleName.ToUpper() && module.validTill != "")
                    {
                        shortLicense.validTill = module.validTill;
                        shortLicense.graceTill = module.graceTill;
                        // An empty item list leaves items as VirtualShortLicenseClass initialises
                        // it. A non-empty one is copied into a new list so later changes to the
                        // module do not affect it.
                        if (module.items.Count > 0)
                        {
                            shortLicense.items = new List<VirtuaModuleItemClass>(module.items);
                        }
                        return shortLicense;
                    }

                }

            }

            return shortLicense;
        }

        /// <summary>
        /// Returns null when no key decrypts the file or when the file lacks the module. It throws
        /// FileNotFoundException for names outside the license folder and ModuleNotFoundException
        /// when SYSTEMS is empty.
        /// </summary>
        public VirtualLicenseClass GetLicense(string licenseFileName, string modulename)
        {
            XmlDocument xml = GetLicenseXml(licenseFileName);
            if (xml != null)
            {
                return LicenseClassFromXml(xml, modulename);
            }
            return null;
        }

        public string EncryptJson(string licenseFileName, string json)
        {
            // The licenseFileName argument is used directly as the BlowFish key text, not as a
            // path.
            return EncryptString(licenseFileName, json);
        }
    }

    public class ClientSample
    {
        public class RegistryUtils
        {
            /// <summary>
            /// Reads from HKEY_LOCAL_MACHINE. If the subkey is missing, OpenSubKey returns null and
            /// GetValue throws NullReferenceException. A non-string value fails the cast.
            /// </summary>
            public static string Read(string subKey, string name)
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey))
                {
                    return (string)key.GetValue(name);
                }
            }

            public static void Write(string subKey, string name, string value)
            {
                // CreateSubKey opens the subkey for writing or creates it first. SetValue stores
                // the text as a string value.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subKey))
                {
                    key.SetValue(name, value);
                }
            }
        }
    }






}
