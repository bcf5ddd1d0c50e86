/*
 * Serializable message types for the license server. Each derives from JsonClass, so it can render
 * itself as JSON or as the inner XML of its data-contract form. Only [DataMember] fields are
 * written. Internal fields work because the data-contract serializers read non-public members.
 * ErrorClass pairs a numeric code from its static list with a description.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using LicenseServer.Exceptions;
using System.Xml.Serialization;


namespace LicenseServer
{
    [DataContract]
    public class JsonClass
    {
        public string ToJson()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // GetType() is the runtime type, so members of the derived class are serialized
                // rather than the empty base.
                var serializer = new DataContractJsonSerializer(GetType());
                serializer.WriteObject(stream, this);
                // The stream must be rewound after writing, or ReadToEnd would return an empty
                // string.
                stream.Position = 0;
                var reader = new System.IO.StreamReader(stream);
                return reader.ReadToEnd();
            }
        }

        public string ToXml()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                var serializer = new DataContractSerializer(GetType());

                serializer.WriteObject(stream, this);
                stream.Position = 0;
                var reader = new System.IO.StreamReader(stream);
                string str = reader.ReadToEnd();
                // The output is cut to the root element's content. For example, "<LicenseItemClass
                // ...><partNumber>A</partNumber><quantity>2</quantity></LicenseItemClass>" gives
                // "<partNumber>A</partNumber><quantity>2</quantity>". The first '>' ends the root
                // start tag, and the last "</" begins the root end tag.
                int beginIndex = str.IndexOf(">") + 1;
                int length = str.LastIndexOf("</") - beginIndex;
                return str.Substring(beginIndex, length);
            }
        }






    }

    [DataContract]
    public class LicenseClass : JsonClass
    {
        [DataMember]
        internal string name;
        [DataMember]
        internal string validTill;
        [DataMember]
        internal string issuedBy;
        [DataMember]
        internal string principal;
        [DataMember]
        internal string issuedDate;
        
        /// <summary>
        /// Returns the first item whose partNumber matches exactly, including case, or null when
        /// none does.
        /// </summary>
        public LicenseItemClass ItemByPartNumber(string partNumber)
        {
            foreach(var item in this.items)
            {
                if (item.partNumber == partNumber)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// XmlElement affects XmlSerializer only, not the data-contract serializers used by ToJson
        /// and ToXml. Data-contract deserialization skips field initializers, so a deserialized
        /// instance gets a list only if the payload holds one.
        /// </summary>
        [XmlElement(ElementName = "items")]
        [DataMember]
        internal List<LicenseItemClass> items = new List<LicenseItemClass>();
    }

    [DataContract]
    public class LicenseItemClass : JsonClass
    {
        [DataMember]
        internal string partNumber;
        [DataMember]
        internal int quantity;
    }
    [DataContract]
    public class LicenseResponse : JsonClass
    {
        [DataMember]
        internal string name;
        [DataMember]
        internal string signature;
        [DataMember]
        internal string data;
    }

    [DataContract]
    public class DatabaseConnection : JsonClass
    {
        [DataMember]
        internal string connectionString;
    }

    [DataContract]
    public class ErrorClass : JsonClass
    {
        /// <summary>
        /// Numeric error codes 100 through 109, one per failure kind, sent in errorCode.
        /// </summary>
        public static int ERROR_INCORRECT_REQUEST = 100;
        public static int ERROR_UNKNOWN_PATH = 101;
        public static int ERROR_PROCESS_LICENSE_REQUEST = 102;
        public static int ERROR_PROCESS_LICENSE_ITEM = 103;
        public static int ERROR_PROCESS_LICENSE = 104;
        public static int ERROR_UNKNOWN_LICENSE_NAME = 105;
        public static int ERROR_FILE_NOT_FOUND = 106;
        public static int ERROR_DECRYPT_ERROR = 107;
        public static int ERROR_LICENSE_ITEM_NOT_FOUND = 108;
        public static int ERROR_LICENSE_NAMES_NOT_EQUAL = 109;

        [DataMember]
        internal int errorCode;
        [DataMember]
        internal string errorDescription;
    }
}
