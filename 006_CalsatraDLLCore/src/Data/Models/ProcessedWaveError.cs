using System;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Struct ProcessedWaveError.
    /// </summary>
    public struct ProcessedWaveError
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public ProcessedWaveErrorTypes Error { get; set; }

        /// <summary>
        /// Gets or sets the underlying error.
        /// </summary>
        /// <value>The underlying error.</value>
        public UInt32 UnderlyingError { get; set; }
    }
}
