/*
 * Holds one license entry, made of a key string, a ushort feature value and a description. It is
 * set only through the constructor, since the setters are private.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    public class LicenseItem
    {
        public string Key { get; private set; }
        public ushort Feature { get; private set; }
        public string Description { get; private set; }

        public LicenseItem(string key, ushort feature, string description)
        {
            Key = key;
            Feature = feature;
            Description = description;
        }
    }
}
