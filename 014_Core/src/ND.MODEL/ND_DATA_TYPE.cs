namespace ND.MODEL
{
    /// <summary>
    /// Bit fields of a variant data type byte (values as the Calsatra.Convert.Pd twin tests them).
    /// </summary>
    public enum ND_DATA_TYPE : byte
    {
        /// <summary>Bytes per unit is 1 &lt;&lt; (type &amp; mask).</summary>
        ND_MASK_BYTES_PER_UNIT = 0x03,
        /// <summary>Zero for integer types.</summary>
        ND_MASK_INT_EXP = 0x30,
        /// <summary>Signed type.</summary>
        ND_SIGN = 0x40,
        /// <summary>Array of units.</summary>
        ND_ARRAY = 0x80
    }
}
