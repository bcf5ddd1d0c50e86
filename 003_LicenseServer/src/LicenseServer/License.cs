using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;


namespace LicenseServer
{
    [DataContract()]
    public class JsonClass
    {
        
        public String ToJson()
        {
           
            using (var mStream = new MemoryStream())
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(this.GetType());
                jsonSerializer.WriteObject(mStream, this);
                mStream.Position = 0;
                StreamReader streamReader = new StreamReader(mStream);
                return streamReader.ReadToEnd();
            }            
        
        }

        public String ToXml()
        {
            using (var mStream = new MemoryStream())
            {
                DataContractSerializer jsonSerializer = new DataContractSerializer(GetType());
                jsonSerializer.WriteObject(mStream, this);
                mStream.Position = 0;
                StreamReader streamReader = new StreamReader(mStream);
                var data = streamReader.ReadToEnd();
                var p1 = data.IndexOf(">") +1;
                var p2 = data.LastIndexOf("</") - p1;
                return data.Substring(p1, p2);
            }                    
        }
    }
}

namespace LicenseServer.License
{
    [DataContract()]
    public class VirtuaModuleItemClass : JsonClass
    {
        [DataMember] internal string name;
    }

    [DataContract()]
    public class VirtualSystemModuleClass:JsonClass
    {
        [DataMember] internal string name;
        [DataMember] internal string validTill;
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

    [DataContract()]
    public class VirtualShortLicenseClass : JsonClass
    {
        [DataMember]  internal string  name;
        [DataMember]  internal string  issuedBy;
        [DataMember]  internal string  principal;
        [DataMember]  internal string  issuedDate;
        [DataMember]  internal int     roomNumbers;
         [DataMember]  internal string  validTill;
        [DataMember, XmlElement(IsNullable = true), XmlElement(ElementName = "items")]
                      internal List<VirtuaModuleItemClass> items = new List<VirtuaModuleItemClass>();
    }
}
