/*
 * Holds a three-element integer Offset array and a 3-by-3 integer matrix K. Both are allocated at
 * construction, so neither starts null.
 */
using System;
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class CompassCalParameters
    {
        #region Variables
        public Int32[] Offset = new Int32[3];
        public DataMatrix<Int32> K = new DataMatrix<Int32>(3, 3);
        #endregion
    }
}
