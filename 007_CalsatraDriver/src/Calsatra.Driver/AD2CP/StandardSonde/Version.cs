/*
 * Holds a major and a minor version number, each limited to 0–255.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class Version
    {
        #region Properties
        public Byte Major { get; set; }
        public Byte Minor { get; set; }
        #endregion
    }
}
