// Replacement for csmatio (not served by the registry): the MAT-file v5 data type and array class codes.
namespace csmatio.common
{
    /// <summary>MAT-file v5 data element types (miXXX) and array classes (mxXXX).</summary>
    public static class MatDataTypes
    {
        public const int miINT8 = 1;
        public const int miUINT8 = 2;
        public const int miINT16 = 3;
        public const int miUINT16 = 4;
        public const int miINT32 = 5;
        public const int miUINT32 = 6;
        public const int miSINGLE = 7;
        public const int miDOUBLE = 9;
        public const int miINT64 = 12;
        public const int miUINT64 = 13;
        public const int miMATRIX = 14;
        public const int miCOMPRESSED = 15;

        public const int mxSTRUCT_CLASS = 2;
        public const int mxCHAR_CLASS = 4;
        public const int mxDOUBLE_CLASS = 6;
        public const int mxSINGLE_CLASS = 7;
        public const int mxUINT8_CLASS = 9;
        public const int mxUINT16_CLASS = 11;
        public const int mxINT32_CLASS = 12;
        public const int mxUINT32_CLASS = 13;
        public const int mxUINT64_CLASS = 15;
    }
}
