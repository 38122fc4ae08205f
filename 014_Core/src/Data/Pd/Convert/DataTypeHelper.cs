using System;

namespace Calsatra.Core.Data.Pd.Convert
{
    /// <summary>
    /// Callback for conversion of a certain number of bytes to an object.
    /// </summary>
    /// <param name="bytes">The source bytes.</param>
    /// <param name="unitSize">The number of bytes that represent the object.</param>
    /// <returns>An object based on the conversion from the source bytes.</returns>
    public delegate object Bytes2ObjConversionCallback(byte[] bytes, Int32 unitSize);

    /// <summary>
    /// Callback for conversion of a certain object to an array of bytes.
    /// </summary>
    /// <param name="o">The source object.</param>
    /// <param name="unitSize">The number of bytes required to represent the object.</param>
    /// <returns>An array of bytes that represent the object.</returns>
    public delegate byte[] Obj2BytesConversionCallback(object o, Int32 unitSize);

    /// <summary>
    /// Container for data structures that are to be handled in a serialized form.
    /// </summary>
    public class DataTypeHelper
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="unitSize">The byte size of one unit of the referenced data type.</param>
        /// <param name="myType">The type of data that is converted.</param>
        /// <param name="doBytes2ObjConversion">Specifies the converter function used to convert the byte data to a well formed object.</param>
        /// <param name="doObj2BytesConversion">Specifies the converter function used to convert the object back to a block of bytes.</param>
        public DataTypeHelper(
            Int32 unitSize,
            Type    myType,
            Bytes2ObjConversionCallback doBytes2ObjConversion,
            Obj2BytesConversionCallback doObj2BytesConversion
        )
        {
            // Both callbacks receive this value on every call, so it sets the unit width for every
            // conversion this helper performs.
            UnitSize = unitSize;
            MyType = myType;
            this.doBytes2ObjConversion = doBytes2ObjConversion;
            this.doObj2BytesConversion = doObj2BytesConversion;
        }

        /// <summary>
        /// Converts bytes of a specific size (number of bytes) into an object.
        /// An example is that the given bytes might comprise a 32 bit float.
        /// In that case the conversion might turn the bytes into such a float.
        /// The resulting object is returned to the user in a boxed format.
        /// </summary>
        /// <param name="bytes">The byte array that holds the raw data to be converted.</param>
        /// <returns>Returns the converted object.</returns>
        public Object ToObject(byte[] bytes)
        {
            // No length or null check is made here, so handling a short, long or null array is
            // left entirely to the callback.
            return doBytes2ObjConversion(bytes, this.UnitSize);
        }

        /// <summary>
        /// Converts an object to a byte array.
        /// The reversed path is given with the method ToObject.
        /// </summary>
        /// <param name="o">The object that is to be converted.</param>
        /// <returns>Returns the byte array that is derived from the object.</returns>
        public byte[] ToBytes(Object o)
        {
            return doObj2BytesConversion(o, this.UnitSize);
        }

        /// <summary>
        /// UnitSize is a public writable field, so changing it after construction changes what
        /// every later ToObject and ToBytes call passes to the callbacks.
        /// </summary>
        public Int32 UnitSize;
        public Type MyType;

        /// <summary>
        /// These are set only in the constructor and are not checked for null, so a null callback
        /// throws NullReferenceException when its conversion is called.
        /// </summary>
        private Bytes2ObjConversionCallback doBytes2ObjConversion;
        private Obj2BytesConversionCallback doObj2BytesConversion;
    }
}
