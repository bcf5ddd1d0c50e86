/*
 * Keeps the client-side license as a single shared instance. LoadLicense reads a port from the
 * settings XML and fetches the license from a local server over a hand-written HTTP request. It
 * decrypts the reply in two Blowfish stages, deserializes a VirtualShortLicenseClass and copies
 * its fields. Feature flags in PartNumbers are switched on only while the issue and expiry dates
 * include the current time, and the License* query methods read those flags. The last non-empty
 * server reply is cached in license.lic next to the entry assembly and used when the server
 * returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using System.Runtime.Serialization.Json;
using System.Reflection;
using System.Management;
using System.Windows.Forms;
using LicenseServer;
using System.Text;
using BlowFishCS;
using System.Security.Cryptography;
using System.Globalization;
using LicenseServer.License;


namespace ZalbeVo.License
{
    /// <summary>
    /// Pairs a feature code with an enabled flag; new instances start disabled unless told
    /// otherwise.
    /// </summary>
    public class PartNumber
    {


        public String PartNumberCode { set; get; }
        public bool IsEnabled { set; get; }

        public PartNumber(String partNumberCode,  bool isEnabled = false)
        {
              PartNumberCode = partNumberCode;
              IsEnabled = isEnabled;
        }
    }
    public sealed class License
    {
        /// <summary>
        /// Stays "Unknown" until ProcessLicenseDocument stores the license name.
        /// </summary>
        public string companyName = "Unknown";
        /// <summary>
        /// Both dates default to DateTime.MinValue until a license is processed.
        /// </summary>
        private DateTime issuedDate = new DateTime();
        private DateTime validTill;
        private String issuedBy;
        private String principal;
        public int numberRooms;


        private string host;
        private string port;

        /// <summary>
        /// Gates LicenceCheckDate: while false, the date check fails no matter what the dates hold.
        /// </summary>
        private Boolean LicenseLoaded = false;
        /// <summary>
        /// Two-digit day, two-digit month and four-digit year, separated by dots; used both to
        /// parse and to format.
        /// </summary>
        private static String SHORT_DATETIME_FORMAT =  "dd.MM.yyyy";
        private static String EXPORT_TO_ELPOST = "EXPORT_TO_ELPOST";
        private static String EXPORT_TO_TERRITORY = "EXPORT_TO_TERRITORY";
        private static String EXPORT_TO_VEGA = "EXPORT_TO_VEGA";
        private static String EXPORT_TO_CABS = "EXPORT_TO_CABS";
        private static String EXPORT_TO_SPHERA = "EXPORT_TO_SPHERA";
        private static String IMPORT_FROM_LOTTE = "IMPORT_FROM_LOTTE";
        private static String DRIVER_REGULA = "DRIVER_REGULA";
        private static String DRIVER_ABBYY = "DRIVER_ABBYY";
        private static String DRIVER_SCANIFY = "DRIVER_SCANIFY";
      
     
        private static String IMAGE_ATTACHMENTS = "IMAGE_ATTACHMENTS";
        private static String PRINT_REPORTS = "PRINT_REPORTS";
        private static String PRINT_IMAGES = "PRINT_IMAGES";

      
        /// <summary>
        /// Each key equals its PartNumber's code, so lookup by key and search by PartNumberCode
        /// find the same entry. All twelve entries start disabled.
        /// </summary>
        Dictionary<String,PartNumber> PartNumbers = new Dictionary<String,PartNumber>()
        {
         {EXPORT_TO_ELPOST,new PartNumber(EXPORT_TO_ELPOST)} ,
    {EXPORT_TO_TERRITORY,new PartNumber(EXPORT_TO_TERRITORY)} ,
    {EXPORT_TO_VEGA,                new PartNumber(EXPORT_TO_VEGA)} ,
    {EXPORT_TO_CABS,                    new PartNumber(EXPORT_TO_CABS)} ,
    {EXPORT_TO_SPHERA,new PartNumber(EXPORT_TO_SPHERA)} ,
    {IMPORT_FROM_LOTTE,    new PartNumber(IMPORT_FROM_LOTTE)} ,
    {DRIVER_REGULA,        new PartNumber(DRIVER_REGULA)},
    {DRIVER_ABBYY,    new PartNumber(DRIVER_ABBYY)},
    {DRIVER_SCANIFY,    new PartNumber(DRIVER_SCANIFY)},
    {IMAGE_ATTACHMENTS,new PartNumber(IMAGE_ATTACHMENTS)} ,
    {PRINT_REPORTS,new PartNumber(PRINT_REPORTS)} ,
    {PRINT_IMAGES        , new PartNumber(PRINT_IMAGES)}
        }; 


        /// <summary>
        /// Created eagerly by the static initializer; the private constructor makes Instance the
        /// only way to reach it.
        /// </summary>
        private static readonly License instance = new License();
        private License(){
  
        }
        public static License Instance {
            get { return instance; }
        }


/// <summary>
/// ChildNodes[1] is the second top-level node, which is the root element when the file starts with
/// an XML declaration. A missing node or a missing "port" attribute throws, and nothing here
/// catches it. The host is always localhost.
/// </summary>
public void LoadLicense(String settings_filename)
{
    XmlDocument doc = new XmlDocument();
    doc.Load(settings_filename);
    var xnode=doc.ChildNodes[1];

    host = "localhost";
    port = xnode.Attributes["port"].Value;

    LicenseServer.License.VirtualShortLicenseClass license_doc=LoadLicenseDocument();

    if (license_doc != null)
    {
        ProcessLicenseDocument(license_doc);
    }
    else
    {
        // Only the flag is cleared; features enabled by an earlier load stay enabled.
        this.LicenseLoaded = false;
    }
}
public object GetLicense( String licenseName)
{
    return HttpGetRequest("http://" + host + ":" + port + "/licenses/"+licenseName, typeof(LicenseServer.LicenseResponse));
}

/// <summary>
/// The values go into the query string exactly as given by String.Format; for example
/// rooms=120&amp;roomsexpected=100.
/// </summary>
public string GetErrorLicense( String licenseName, int roomNumbers, int roomNumbersExpected, String resort)
{
    return GetStr2(
        String.Format(
            "http://licensing.example:80/licenses/license.php?licenseerror={0}&rooms={1}&roomsexpected={2}&resort={3}"
        , licenseName
        , roomNumbers
        , roomNumbersExpected
        , resort)
        );
}

/// <summary>
/// Sends an HTTP/1.0 GET that keeps the query string through PathAndQuery. It reads until the
/// server closes the connection, casting each byte to a char, then keeps only the text after the
/// first blank line that ends the headers. Any exception gives "".
/// </summary>
public static String GetStr2(String url)
{
    String response = "";
    try
    {
        Uri uri = new Uri(url);
        TcpClient client = new TcpClient(uri.Host, uri.Port);
        NetworkStream stream = client.GetStream();
        String request = "GET " + uri.PathAndQuery + " HTTP/1.0" + "\r\nHost: " + uri.Host + "\r\nConnection: Close\r\n\r\n";
        // Translate the Request message into ASCII and store it as a Byte array.
        Byte[] data = System.Text.Encoding.ASCII.GetBytes(request);

        // Send the request message.
        stream.Write(data, 0, data.Length);
        stream.Flush();
        // Receive the Web Server response.
        response = "";
        Int32 bytes = 0;
        do
        {
            // ReadByte returns -1 at end of stream, which ends the loop.
            bytes = stream.ReadByte();
            if (bytes >= 0)
            {
                response = response + (char)bytes;
            }
        } while (bytes >= 0);

        client.Close();
        response = response.Substring(response.IndexOf("\r\n\r\n") + 4);
    }
    catch (Exception ex)
    {
        response = "";
    }
    return response;
}

/// <summary>
/// Works like GetStr2, but sends HTTP/1.1 and uses AbsolutePath, so any query string in url is not
/// sent.
/// </summary>
public static String GetStr(String url)
{
    Uri uri;
    TcpClient client;
    NetworkStream stream;
    Byte[] data;
    String response;
    Int32 bytes;
    try
    {
     uri = new Uri(url);
          client = new TcpClient(uri.Host, uri.Port);
         stream = client.GetStream();
        // Translate the Request message into ASCII and store it as a Byte array.

        data = System.Text.Encoding.ASCII.GetBytes("GET " + uri.AbsolutePath + " HTTP/1.1" + "\r\nHost: " + uri.Host + "\r\nConnection: Close\r\n\r\n");

        // Send the request message.
        stream.Write(data, 0, data.Length);
        stream.Flush();
        // Receive the Web Server response.
           response = "";
          bytes = 0;
        do
        {
            bytes = stream.ReadByte();
            if (bytes >= 0)
            {
                response = response + (char)bytes;
            }
        } while (bytes >= 0);

        client.Close();
        response = response.Substring(response.IndexOf("\r\n\r\n") + 4);
    }
    catch (Exception ex)
    {
        response = "";
    }
    return response;
}

/// <summary>
/// If the fetch succeeds, the body is cached to license.lic; if it comes back empty, the cached
/// file is used instead. If neither is available, deserializing "" throws and the inner catch
/// returns null. A body containing "errorCode" after position 0 is read as ErrorClass, and any
/// other body as classType.
/// </summary>
public static object HttpGetRequest(string url, Type classType)
{
    try
    {
        string mfile = GetStr(url);

        string filename = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\" + "license.lic";
        if (mfile != "")
        {
            File.WriteAllText(filename, mfile);
        }
        else if (File.Exists(filename))
        {
            mfile = File.ReadAllText(filename);
        }
        try
        {
            object xresult = null;
                if (mfile.IndexOf("errorCode") > 0)
                {
                    xresult = Deserialise(mfile, typeof(LicenseServer.ErrorClass));
                }
                else
                {
                    
                     xresult = Deserialise(mfile, classType);
                }
            return xresult;

        }
        catch (Exception ex)
        {
            return null;
        }
    }
     catch (Exception err){
        // Reached only by failures outside the inner try, such as resolving the entry assembly
        // path or writing the cache file.
        MessageBox.Show("Error2->" + err.Message);
     }
        return null;
    }

    /// <summary>
    /// The JSON is encoded as UTF-16, which DataContractJsonSerializer detects from the stream.
    /// Invalid JSON throws, and the caller must handle that.
    /// </summary>
    public static object Deserialise(String json, Type classType)
    {
        object obj = null;
        using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
        {
            var serializer = new DataContractJsonSerializer(classType);
            obj = serializer.ReadObject(ms);
            return obj;
        }
    }   

    /// <summary>
    /// Queries WMI for disk drives and returns the first non-empty serial number, or "" if there is
    /// none. Only ManagementException is handled; other exceptions propagate.
    /// </summary>
    public string driveser()
    {
        string strHardDiskSerialNumber = null;
        strHardDiskSerialNumber = "";
        try
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
            foreach (ManagementObject wmi_HD in searcher.Get())
            {
               if (!string.IsNullOrEmpty(wmi_HD["SerialNumber"].ToString()))
                {
                    strHardDiskSerialNumber = wmi_HD["SerialNumber"].ToString();
                    break;
                }
            }
        }
        catch (ManagementException ex)
        {

        }
        return strHardDiskSerialNumber;
    }

  /// <summary>
  /// Fetches the license named "pm". An ErrorClass reply is shown in a message box and null is
  /// returned, and null is also returned when there is no reply.
  /// </summary>
  private LicenseServer.License.VirtualShortLicenseClass LoadLicenseDocument(){
  
    object result= GetLicense("pm");


  if (result != null)
      if (result.GetType() == typeof (LicenseServer.ErrorClass))
      {
          LicenseServer.ErrorClass error = (LicenseServer.ErrorClass)result;
          MessageBox.Show(String.Format("Code: {0}, description: {1}", error.errorCode, error.errorDescription));
      }
      else
      {

          
          LicenseServer.LicenseResponse response = (LicenseServer.LicenseResponse)result;

            // The key to decrypt license file
            String licenseFileKey = Decrypt(response.name, response.signature);

            // The second key is the license name followed by the decrypted file key.
            String licenseKey = Decrypt(response.name + licenseFileKey.Replace("\0", ""), response.data);

            // If either decryption failed, licenseKey is "" and Deserialise throws. There is no
            // catch here, so the exception propagates out of LoadLicense.
            var license_json = (LicenseServer.License.VirtualShortLicenseClass)Deserialise(licenseKey, typeof(LicenseServer.License.VirtualShortLicenseClass));
            
            return license_json;
      }
           
        return null; 
    
    }

  /// <summary>
  /// Runs base64 decode, Blowfish ECB decrypt and UTF-8 decode, then removes NUL characters. On
  /// failure it shows the message and returns "".
  /// </summary>
  private String Decrypt(String key, String json)
  {
      try{
          BlowFish bf = new BlowFish(Encoding.UTF8.GetBytes(key));
          var data = Convert.FromBase64String(json);
        var decrypted = bf.Decrypt_ECB(data);
        var s=Encoding.UTF8.GetString(decrypted);
     
        return s.Replace("\0","");

      }catch (Exception ex)
      {
          MessageBox.Show(ex.Message);
      }

        return "";
   }

  /// <summary>
  /// Exact parse with the invariant culture; a string in another shape throws FormatException, and
  /// a null string throws ArgumentNullException.
  /// </summary>
  public static DateTime StringToDateTime(String str, String format)
  {
    return DateTime.ParseExact(str,format,CultureInfo.InvariantCulture);
  }

 /// <summary>
 /// The fields are assigned before the date check so that LicenceCheckDate tests the new dates.
 /// Items are enabled only when the check passes, and names not found in PartNumbers are ignored.
 /// Flags are never set back to false here.
 /// </summary>
 private void ProcessLicenseDocument( LicenseServer.License.VirtualShortLicenseClass doc){
	
		LicenseLoaded = true;
            companyName=   doc.name;
            validTill=StringToDateTime( doc.validTill,SHORT_DATETIME_FORMAT );
            issuedBy=   doc.issuedBy ;
            principal= doc.principal;
            issuedDate=StringToDateTime( doc.issuedDate,SHORT_DATETIME_FORMAT)  ;
            numberRooms = doc.roomNumbers;

		// Check validity
	
		if (LicenceCheckDate() == true)
		{	
            
			    foreach (LicenseServer.License.VirtuaModuleItemClass item in doc.items)
			    {
                    var pn  = PartNumberByCode(item.name);
                    if (pn != null)
                        pn.IsEnabled = true;
                 
			    }
		}
    }

 /// <summary>
 /// Linear search over the dictionary values; returns null for an unknown code.
 /// </summary>
 private PartNumber PartNumberByCode(String partNumberCode)
 {
        foreach (var partNumber in PartNumbers.Values)
            if (partNumber.PartNumberCode == partNumberCode)
            {
                return partNumber;
            }

        return null;
 }

 /// <summary>
 /// The indexer throws KeyNotFoundException for an unknown key. Every caller in this class passes
 /// one of the defined constants, all of which are keys.
 /// </summary>
 private bool PartNumberIsEnabled(String partNumberName)
 {
        var partNumber = PartNumbers[partNumberName];

        return partNumber != null && partNumber.IsEnabled;
 }
 public bool LicenseExportToElpost() { return PartNumberIsEnabled(EXPORT_TO_ELPOST); }
 public bool LicenseExportToTerritory() {return PartNumberIsEnabled(EXPORT_TO_TERRITORY); }
 public bool LicenseExportToVega() {return PartNumberIsEnabled(EXPORT_TO_VEGA); }
 public bool LicenseExportToCabs() {return PartNumberIsEnabled(EXPORT_TO_CABS); }
 public bool LicenseExportToSphera() {return PartNumberIsEnabled(EXPORT_TO_SPHERA); }
 public bool LicenseImportFromLotte() {return PartNumberIsEnabled(IMPORT_FROM_LOTTE); }
 public bool LicenseDriverRegula() {  return PartNumberIsEnabled(DRIVER_REGULA);}
 public bool LicenseDriverAbbyy() { return PartNumberIsEnabled(DRIVER_ABBYY); }
 public bool LicenseDriverScanify() { return PartNumberIsEnabled(DRIVER_SCANIFY); }
 public bool LicenseImageAttachments() { return PartNumberIsEnabled(IMAGE_ATTACHMENTS); }
 public bool LicensePrintReports() {return PartNumberIsEnabled( PRINT_REPORTS); }
 public bool LicensePrintImages() {return PartNumberIsEnabled(PRINT_IMAGES); }

	/// <summary>
	/// Both ends are inclusive, and the current time is local time. Parsed dates carry the time
	/// 00:00, so any moment after midnight on the validTill day is already past validTill.
	/// </summary>
	public Boolean LicenceCheckDate()
	{	
        if (LicenseLoaded == false)
            return false;
		if ((DateTime.Now >= issuedDate && DateTime.Now <= validTill))
			return true;
		else
			return false;
	}

	/// <summary>
	/// Before a license is loaded, this returns "01.01.0001", the formatted DateTime.MinValue.
	/// </summary>
	public String IssuedDate()
	{
		return issuedDate.ToString(License.SHORT_DATETIME_FORMAT);
	}
	public String ValidTill()
	{
		return validTill.ToString(License.SHORT_DATETIME_FORMAT);
	}
}

}
