using System;
using System.Collections.Generic;


namespace Calsatra.Core.Data.Pd.Block
{
    /// <summary>
    /// Defines the width of the Size field which indicates when to read the data. It defines
    /// a constant size if the width is set to zero.
    /// </summary>
    public class BlockDataMetaDefinition
    {
        /// <summary>
        /// When set, the reader takes FixSize as the chunk length and reads no size field, so
        /// MaxSize, the handler and SizeDataLength are not used for that type.
        /// </summary>
        public readonly UInt16? FixSize;
        /// <summary>
        /// Null falls back to the reader's own cap (2048 in PdBlockReader).
        /// </summary>
        public readonly UInt16? MaxSize;

        /// <summary>
        /// Gets a copy of the SizeDataLength bytes that follow the id and type bytes, and returns
        /// the chunk length in bytes.
        /// </summary>
        public readonly Func<byte[], UInt16> SizeCalcualtionHandler;
        public readonly UInt16 SizeDataLength;

        public readonly bool HasTimeStamp;

        /// <summary>
        /// True when the header of the type varies in size (profiles), false for a fixed header (wave samples);
        /// both read their size from the size field.
        /// </summary>
        public readonly bool VariableHeaderSize;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="fixSize">Sets a fix size with no size field, SizeWidth is set to 0.</param>
        /// <param name="maxSize">Maximum size to prevent errors, only used when SizeWidth is larger than 0.</param>
        /// <param name="handler">A custom calculation handler (if needed).</param>
        /// <param name="sizeLength">The number of bytes used for the size field.</param>
        /// <param name="hasTimeStamp">True when this type has a PdClock time stamp.</param>
        /// <param name="variableheadersize">True when the header of this type varies in size.</param>
        public BlockDataMetaDefinition(UInt16? fixSize = null, UInt16? maxSize = null, Func<byte[], UInt16> handler = null, UInt16 sizeLength = 2, bool hasTimeStamp=false, bool variableheadersize = true)
        {
            this.FixSize = fixSize;
            this.MaxSize = maxSize;

            this.SizeCalcualtionHandler = handler;
            this.SizeDataLength = sizeLength;

            this.HasTimeStamp = hasTimeStamp;
            this.VariableHeaderSize = variableheadersize;
        }

        /// <summary>
        /// Memberwise copy; both copies share the same handler delegate.
        /// </summary>
        public BlockDataMetaDefinition Clone()
        {
            return (BlockDataMetaDefinition)this.MemberwiseClone();
        }
    }

    public class BlockDataMetaDefinitionDictionary : Dictionary<byte, BlockDataMetaDefinition>
    {
        public BlockDataMetaDefinitionDictionary() : base() { }


    }
}
