/*
 * Defines the data contracts for a license as the client deserializes it with
 * DataContractJsonSerializer. The full form nests systems, then modules, then named items, and
 * gives each module its own validity and grace dates. The short form flattens this into one
 * license that holds dates, a room count and a single list of items. Dates are kept as strings,
 * and the client parses them as day, month and year separated by dots.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;


namespace LicenseServer.License
{
    [DataContract()]
    public class VirtuaModuleItemClass : JsonClass
    {
        [DataMember] internal string name;
    }

    /// <summary>
    /// validTill and graceTill are strings, not DateTime values, so parsing is left to the reader.
    /// </summary>
    [DataContract()]
    public class VirtualSystemModuleClass:JsonClass
    {
        [DataMember] internal string name;
        [DataMember] internal string validTill;
        [DataMember] internal string graceTill;
        [DataMember, XmlElement(ElementName = "items")] internal List<VirtuaModuleItemClass> items = new List<VirtuaModuleItemClass>();
    }

   
    [DataContract()]
    public class VirtualSystemClass:JsonClass
    {
        [DataMember] internal string name;
        [DataMember, XmlElement(ElementName = "modules")] internal List<VirtualSystemModuleClass> modules = new List<VirtualSystemModuleClass>();
    }


    [DataContract()]
    public class VirtualLicenseClass:JsonClass
    {
        [DataMember] internal string name;
        [DataMember] internal string issuedBy;
        [DataMember] internal string principal;
        [DataMember] internal string issuedDate;
        [DataMember] internal int roomNumbers;
        [DataMember, XmlElement(ElementName = "systems")] internal List<VirtualSystemClass> systems = new List<VirtualSystemClass>(); 
    }

    /// <summary>
    /// This is the shape LoadLicenseDocument deserializes. name, issuedDate, validTill, roomNumbers
    /// and items feed the singleton License.
    /// </summary>
    [DataContract()]
    public class VirtualShortLicenseClass : JsonClass
    {
        [DataMember]  internal string  name;
        [DataMember]  internal string  issuedBy;
        [DataMember]  internal string  principal;
        [DataMember]  internal string  issuedDate;
        [DataMember]  internal int     roomNumbers;
         [DataMember]  internal string  validTill;
         [DataMember]  internal string  graceTill;
        /// <summary>
        /// The XmlElement attributes affect only XmlSerializer; JSON uses the DataMember name
        /// "items".
        /// </summary>
        [DataMember, XmlElement(IsNullable = true), XmlElement(ElementName = "items")]
                      internal List<VirtuaModuleItemClass> items = new List<VirtuaModuleItemClass>();
    }
}
