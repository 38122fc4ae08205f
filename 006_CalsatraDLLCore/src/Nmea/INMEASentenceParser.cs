namespace Calsatra.Core.Nmea
{
    /// <summary>
    /// The non-generic base lets parsers for different data types be held in one collection. The
    /// generic interface hides Parse and Format with typed versions, so implementations supply
    /// both.
    /// </summary>
    public interface INMEASentenceParser
    {
        string Identifier { get; }

        NMEAData Parse(NMEASentence inputString);

        /// <summary>
        /// Default arguments are bound from the declared type at compile time, so calls through
        /// either interface use that interface's own default.
        /// </summary>
        NMEASentence Format(NMEAData data, bool withCheckSum = true);
    }

    /// <summary>
    /// Defines a parser for a NMEA sentence
    /// </summary>
    /// <typeparam name="T">Data type</typeparam>
    public interface INMEASentenceParser<T> : INMEASentenceParser where T : NMEAData
    {
        /// <summary> 
        /// Parse a NMEA sentence into a NMEA data structure
        /// Example: $DPHPR,12,26,02,092538,44,+24.805,-15,2,*3E" -> NMEA_DPHPR structure
        /// </summary>
        /// <param name="inputString">String to parse</param>
        new T Parse(NMEASentence inputString);

        /// <summary> 
        /// Format the NMEA data in a NMEA sentence
        /// Example: NMEA_DPHPR structure -> "$DPHPR,12,26,02,092538,44,+24.805,-15,2,*3E"
        /// </summary>
        /// <param name="data">Parsed data</param>
        new NMEASentence Format(T data, bool withCheckSum = true);
    }
}
