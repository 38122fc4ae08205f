using System;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Struct InstrumentError.
    /// </summary>
    public struct InstrumentError
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public InstrumentErrorTypes Error { get; set; }

        /// <summary>
        /// Gets or sets the underlying error.
        /// </summary>
        /// <value>The underlying error.</value>
        public UInt32 UnderlyingError { get; set; }
    }
}
