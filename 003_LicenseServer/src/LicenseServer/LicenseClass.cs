/*
 * Defines the data contracts exchanged with the license server and read by
 * DataContractJsonSerializer. A license carries a name, validity and issuer data, plus a list of
 * part-number items with quantities. A response carries an encrypted license as name, signature
 * and data strings, and an error carries a numeric code and a description. The fields are internal
 * but marked DataMember, so the serializer still reads and writes them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
namespace LicenseServer
{
    [DataContract()]
    public class LicenseClass:JsonClass
    {
        [DataMember] internal String name;
        [DataMember] internal String validTill;
        [DataMember] internal String issuedBy;
        [DataMember] internal String principal;
        [DataMember] internal String issuedDate;

        [DataMember, XmlElement(ElementName = "items")]  internal List<LicenseItemClass> items = new List<LicenseItemClass>();

        /// <summary>
        /// Linear search with ordinal, case-sensitive string equality; returns the first item whose
        /// partNumber matches, or null when none does or the list is empty.
        /// </summary>
        public LicenseItemClass ItemByPartNumber(String partNumber)
        {
            foreach (LicenseItemClass item in items)
            {
                if (item.partNumber == partNumber)
                {
                    return item;
                }
            }

            return null;

        }
    }

    [DataContract()]
    public class LicenseItemClass:JsonClass
    { 
	    [DataMember] internal String partNumber;
        [DataMember] internal int quantity;
    }
    /// <summary>
    /// On the client, signature is decrypted with name as the Blowfish key to get a file key, and
    /// data is decrypted with name plus that key to get the license JSON.
    /// </summary>
    [DataContract()]
    public class LicenseResponse:JsonClass
    {
        [DataMember] internal string name;
        [DataMember] internal string signature;
        [DataMember] internal string data;
    }
    /// <summary>
    /// The client deserializes a response as this class whenever the body contains "errorCode". The
    /// codes are static fields that are not readonly, so any code can change them at run time.
    /// </summary>
    [DataContract()]
    public class ErrorClass:JsonClass
    {
        public static int  ERROR_INCORRECT_REQUEST = 100;
        public static int  ERROR_UNKNOWN_PATH = 101;
        public static int  ERROR_PROCESS_LICENSE_REQUEST = 102;
        public static int  ERROR_PROCESS_LICENSE_ITEM = 103;
        public static int  ERROR_PROCESS_LICENSE = 104;
        public static int  ERROR_UNKNOWN_LICENSE_NAME = 105;
        public static int ERROR_FILE_NOT_FOUND = 106;
        public static int ERROR_DECRYPT_ERROR = 107;
        public static int ERROR_LICENSE_ITEM_NOT_FOUND = 108;
	    [DataMember] internal int errorCode;
	    [DataMember] internal String errorDescription; 
    }
}
