/*
 * Reads the serial number and instrument name through the GetOnly ID command. BBPIdSet holds the
 * same two keys for writing through the SetOnly WBSN command, so reads and writes use separate
 * types.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("ID", CommandSyntaxType.GetOnly)]
    public class BBPId
    {
        [CommandParameter("SN")]
        public UInt32 SerialNumber { get; set; }        
        [CommandParameter("STR")]
        public string InstrumentName { get; set; }
    }

    [CommandDefinition("WBSN", CommandSyntaxType.SetOnly)]
    public class BBPIdSet
    {
        [CommandParameter("SN")]
        public UInt32 SerialNumber { get; set; }
        [CommandParameter("STR")]
        public string InstrumentName { get; set; }
    }
}
