using System;
using System.IO;
using System.Runtime.Serialization;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Clones an existing object as a copy
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Performs a deep Copy of the object via serialization.
        /// </summary>
        public static T Clone<T>(this T source)
        {
            // T is checked before source, so a non-serializable T throws even for a null source.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The PropertyType must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (ReferenceEquals(source, null))
            {
                return default(T);
            }

            // PreserveObjectReferences keeps shared and cyclic references shared in the copy.
            var serializer = new DataContractSerializer(typeof(T), new DataContractSerializerSettings { PreserveObjectReferences = true });
            using (Stream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
