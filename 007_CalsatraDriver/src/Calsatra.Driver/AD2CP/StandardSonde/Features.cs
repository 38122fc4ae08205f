/*
 * Holds one on/off flag per measurement feature, and every flag starts false.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class Features
    {
        #region Properties
        public Boolean Profile { get; set; }
        public Boolean Bottomtracking { get; set; }
        public Boolean Burst { get; set; }
        public Boolean Hr { get; set; }
        public Boolean Ast { get; set; }
        #endregion
    }
}
