/*
 * Reads license files kept as base64 text in a "license" folder under the current directory, then
 * decrypts them with the BlowFish class in ECB mode and inflates the result into XML. The key for
 * main.lic is the MD5 hex of the disk serial number. The decrypted content of main.lic is hashed
 * again with MD5, and that hash is the key for every other license file. GetLicenseXml(String)
 * builds the path and gets the key, then hands off to the private overload, which runs
 * DecryptFile. DecryptFile records success in LicenseKeyCorrect. EncryptJson goes the other way,
 * giving base64 ciphertext with no compression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BlowFishCS;
using LicenseServer.Hardware;
using LicenseServer.Cryptography;
using System.IO;
using System.Xml;

namespace LicenseServer.HTTPServer
{
 public class LicenseManager
 {

    /// <summary>
    /// Set to false at the start of every DecryptFile call and set to true only after decryption
    /// and decompression both succeed; EncryptString also clears it when it fails, so it reflects
    /// the most recent operation on this instance.
    /// </summary>
    public Boolean LicenseKeyCorrect = false;
   public string LicenseName = null;
   /// <summary>
   /// Gives the key used by GetLicenseXml(String): the 32-character MD5 hex of the decrypted name
   /// stored in main.lic.
   /// </summary>
   public static String GetLicenseNameMd5()
    {
        return MD5.MD5Encode(GetLicenseNameFromFile());
    }

   /// <summary>
   /// The Blowfish key is the MD5 hex of the disk serial number, so the result depends on the
   /// machine's disk. The ciphertext bytes are turned back into an ASCII string because the string
   /// overload of Decrypt_ECB is used. Any exception from reading, base64 decoding or decryption
   /// propagates to the caller.
   /// </summary>
   public static String GetLicenseNameFromFile()
     {
       var data = Convert.FromBase64String(File.ReadAllText(DiskUtils.GetCurrentDirectory()+"\\license\\main.lic"));

        String keyMd5 = MD5.MD5Encode(DiskUtils.GetDiskSerialNumber());
     
       BlowFish bf = new BlowFish(Encoding.UTF8.GetBytes(keyMd5));

        return  bf.Decrypt_ECB(Encoding.ASCII.GetString(data));
    
    }


  /// <summary>
  /// DeflateStream reads raw deflate data. StreamReader decodes the inflated bytes as UTF-8 by
  /// default and returns the whole text.
  /// </summary>
  static    private string ZLibDecompress(byte[] data)
   {
       using (MemoryStream input = new MemoryStream())
       {
           using (MemoryStream inStream = new MemoryStream(data, 0, data.Length))
           {
               using (
               System.IO.Compression.DeflateStream zipStream = new System.IO.Compression.DeflateStream(inStream,
                                                                                                       System.IO.
                                                                                                           Compression.
                                                                                                           CompressionMode
                                                                                                           .Decompress))
               {
                   StreamReader streamReader = new StreamReader(zipStream);
            
                   return streamReader.ReadToEnd(); ;
               }
           }
       }
   }

    /// <summary>
    /// Close must come before ToArray so that the compressor writes its final block into
    /// compressStream; otherwise the returned bytes would be incomplete.
    /// </summary>
    public static byte[] Compress(Stream input)
    {
        using (var compressStream = new MemoryStream())
        using (var compressor = new System.IO.Compression.DeflateStream(compressStream, System.IO.Compression.CompressionMode.Compress))
        {
            input.CopyTo(compressor);
          
            compressor.Close();
            return compressStream.ToArray();
        }
    }

    static private byte[] ZLibCompress(byte[] data)
    {
     
        return Compress(new MemoryStream(data,0,data.Length));
    }

  

    /// <summary>
    /// Runs base64 decode, Blowfish ECB decrypt and inflate, in that order. It returns "" when the
    /// file is missing or any step throws, and callers treat an empty string as failure.
    /// </summary>
    private String DecryptFile(String key, String filename)
    {
        LicenseKeyCorrect = false;
        if (File.Exists(filename))
        {
            try
            {
                BlowFish bf = new BlowFish(Encoding.UTF8.GetBytes(key));
                var data = Convert.FromBase64String(File.ReadAllText(filename));
                var decrypted = bf.Decrypt_ECB(data);
                var decompressed = ZLibDecompress(decrypted);
                LicenseKeyCorrect = true;

                return decompressed;
            }
            catch (Exception ex)
            {
                LicenseKeyCorrect = false;
            }
        }
        return "";
    }

/// <summary>
/// ASCII encoding turns any non-ASCII character into '?', so the plaintext must be ASCII to
/// round-trip. Unlike DecryptFile, there is no compression step. Returns "" on any exception.
/// </summary>
private String EncryptString(String key, String str) {

  try {
        BlowFish bf = new BlowFish(Encoding.UTF8.GetBytes(key));
        var data = Encoding.ASCII.GetBytes(str);
        var encrypted = Convert.ToBase64String(bf.Encrypt_ECB(data));
    
        return encrypted;
    
    }
    catch (Exception ex) {
        LicenseKeyCorrect = false;
    }
 
  return "";
}

    /// <summary>
    /// Returns null if the file is missing or decryption yields nothing. NUL characters are removed
    /// before LoadXml, which would reject them. Malformed XML still throws from LoadXml.
    /// </summary>
    private XmlDocument GetLicenseXml(String key, String filename)
    {
        if (File.Exists(filename))
        {
          String str=  DecryptFile(key,filename);
          if (str.Length > 0)
          {
              System.Xml.XmlDocument doc = new XmlDataDocument();
              doc.LoadXml(str.Replace("\0", ""));
              return doc;
          }

        }

        return null; 
    
    }

    /// <summary>
    /// For example, "pm" gives "&lt;current directory&gt;\license\pm.lic".
    /// </summary>
    public static String GetLicenseFileFullName(String licenseFileName) {
        return String.Format("{0}\\license\\{1}.lic", DiskUtils.GetCurrentDirectory(), licenseFileName);
    }

    public XmlDocument GetLicenseXml(String licenseFileName)
    {
        var fullLicenseFileName = GetLicenseFileFullName(licenseFileName);
        String keyMd5 =GetLicenseNameMd5();
      
            return GetLicenseXml(keyMd5, fullLicenseFileName);
        
    }


    /// <summary>
    /// The licenseFileName argument itself is used as the Blowfish key, not the MD5-derived key
    /// used for reading.
    /// </summary>
    public  String EncryptJson(String licenseFileName, String json) {
        return EncryptString(licenseFileName, json);
    }

    }
   
}
