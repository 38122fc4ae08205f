/*
 * Parses one directory-listing line into permissions, links, owner, size, time and name. The line
 * is split on spaces after its double quotes are removed.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class RecorderFileInfo
    {
        public string Permissions { get; private set; }
        public int Links { get; private set; }
        public string Owner { get; private set; }
        public string Group { get; private set; }
        public uint Size { get; private set; }
        public DateTime Time { get; private set; }
        public string Name { get; private set; }

        public RecorderFileInfo(string info)
        {
            // Repeated spaces produce no empty tokens, so columns can be padded. A null info
            // throws here.
            var data = info.Replace("\"","").Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);
            // Any token count other than nine leaves every property at its default, for example a
            // name containing a space.
            if (data.Length == 9)
            {
                Permissions = data[0];
                int links;
                if (int.TryParse(data[1], out links))
                    Links = links;
                Owner = data[2];
                uint size;
                if (uint.TryParse(data[3], out size))
                    Size = size;
                DateTime time;
                // Tokens 4 to 7 are joined in the order 5, 4, 7, 6. If parsing fails, Time stays
                // at DateTime's default.
                if (DateTime.TryParse(data[5] + " " + data[4] + " " + data[7] + " " + data[6], out time))
                    Time = time;
                Name = data[8];
            }
        }
    }
}
