/*
 * Saves objects to XML files and loads them back with XmlSerializer. Saving goes through a memory
 * stream and an XmlDocument before the file is written. Loading reads the file into an XmlDocument
 * and deserializes its text through a reader that prohibits DTDs.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Calsatra.SeaConfig.Core.Misc
{
    public static class ObjectXmlSerializer
    {
        public static void SerializeObject<T>(T serializableObject, string fileName)
        {
            // A null object writes nothing and leaves any existing file untouched.
            if(serializableObject == null)
            {
                return;
            }

            try
            {
                var xmlDocument = new XmlDocument();
                // The serializer is built for the runtime type rather than T, so members of a
                // derived class are included.
                var serializer = new XmlSerializer(serializableObject.GetType());
                using(MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    xmlDocument.Save(fileName);
                    stream.Close();
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        public static T DeSerializeObject<T>(string fileName)
        {
            // A null or empty path returns default(T) without touching the file system.
            if(string.IsNullOrEmpty(fileName))
            {
                return default(T);
            }

            T objectOut = default(T);

            try
            {
                var xmlDocument = new XmlDocument();
                // With no resolver, no external resources are fetched while the document loads.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(fileName);
                using(var reader = new StringReader(xmlDocument.OuterXml))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    using(var xmlReader = new XmlTextReader(reader))
                    {
                        // A DOCTYPE in the reloaded text makes deserialization throw instead of
                        // being processed.
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        xmlReader.XmlResolver = null;
                        objectOut = (T)serializer.Deserialize(xmlReader);
                        xmlReader.Close();
                    }

                    reader.Close();
                }
            }
            catch(Exception)
            {
                throw;
            }

            return objectOut;
        }
    }
}
