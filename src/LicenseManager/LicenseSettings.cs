/*
 * Holds the license name, Oracle connection string, PMS type and resort, and converts them to and
 * from XML with XmlSerializer. ToString produces the XML, and LoadFromString rebuilds an instance
 * from it.
 */
using System.Xml.Serialization;
using System;

using System.IO;

namespace LicenseManager
{
    public class LicenseSettings
    {
        public string licenseName;
        public string dbConnectionString;
        public String pmsType;
        public String resort;

        /// <summary>
        /// Returns the serialized XML rather than a display name, so LoadFromString(ToString())
        /// restores all four public fields.
        /// </summary>
        public override string ToString()
        {
           XmlSerializer ser  = new XmlSerializer(this.GetType());
            using (StringWriter sw = new StringWriter())
            {
                ser.Serialize(sw, this);
                return sw.ToString();
            }
        }

        static public LicenseSettings LoadFromString(String objectData)
        {
            return (LicenseSettings)XmlDeserializeFromString(
                 objectData, typeof(LicenseSettings));
        }

        /// <summary>
        /// Deserialize throws InvalidOperationException on malformed XML or a wrong root element;
        /// nothing is caught here.
        /// </summary>
        private static object XmlDeserializeFromString(String objectData, System.Type type)
        {
            XmlSerializer serializer;
            serializer = new
            XmlSerializer(type);
            object result;

            using (System.IO.TextReader reader = new StringReader(objectData))
            {
                result = serializer.Deserialize(reader);
            }

            return result;
        }

    }

}
