/*
 * Holds a single 3-by-3 double matrix M, created at construction.
 */
using System;
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class CalAcclAlignParameters
    {
        #region Variables
        public DataMatrix<Double> M = new DataMatrix<Double>(3, 3);
        #endregion
    }
}
