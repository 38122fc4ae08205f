/*
 * Identifies the device configuration a rule belongs to and matches rule keys against a requested
 * device. Equality, hashing and IsValidFor compare head frequency, frequency, bandwidth, the
 * multiplexer flag and the firmware major version divided by 1000. Product is stored and
 * serialized but never compared.
 */
using System;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Validator
{
    public class Key:IEquatable<Key>
    {
        public string Product { get; set; }
        public int HeadFrequency { get; set; }
        public Version FWVersion { get; set; }
        public int Frequency { get; set; }
        public Bandwidth BandWidth { get; set; }
        public bool Multiplexor { get; set; }   

        public Key()
        { 
        }

        public Key(string product, int headfrequency, Version fwversion, int frequency, Bandwidth bandwidth, bool multiplexor)
        {
            Product = product;
            HeadFrequency = headfrequency;
            FWVersion = fwversion;
            Frequency = frequency;
            BandWidth = bandwidth;
            Multiplexor = multiplexor;
        }

        public bool Equals(Key other)
        {
            if (other == null)
            {
                return false;
            }
            // Integer division groups majors by thousands: 2104 and 2999 both give 2 and compare
            // equal, while 3001 gives 3 and does not. FWVersion must be non-null on both keys.
            return this.HeadFrequency == other.HeadFrequency &&
                   (FWVersion.Major/1000) == (other.FWVersion.Major/1000) &&
                   this.Frequency == other.Frequency &&
                this.BandWidth == other.BandWidth &&
                this.Multiplexor == other.Multiplexor;
        }

        public bool IsValidFor(Key other)
        {
            if (other == null)
            {
                return false;
            }
            // A rule key applies when its firmware version is at least the requested one within
            // the same thousand group: a rule at 2105.0 applies to a request for 2100.0 but not to
            // one for 2110.0.
            return this.HeadFrequency == other.HeadFrequency &&
                   this.FWVersion >= other.FWVersion && 
                    (FWVersion.Major/1000) == (other.FWVersion.Major/1000) &&
                    this.Frequency == other.Frequency &&
                    this.BandWidth == other.BandWidth &&
                    this.Multiplexor == other.Multiplexor;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((Key)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses exactly the fields Equals compares, including the thousand group, so equal
                // keys hash alike.
                var hashCode = HeadFrequency.GetHashCode();
                hashCode = (hashCode * 397) ^ (FWVersion.Major / 1000).GetHashCode();
                hashCode = hashCode ^ (Frequency.GetHashCode());
                hashCode = hashCode ^ (BandWidth.GetHashCode());
                hashCode = hashCode ^ (Multiplexor.GetHashCode());
                return hashCode;
            }
        }

        public static bool operator ==(Key key1, Key key2)
        {
            // Two nulls are equal and one null is unequal; the casts to object keep this operator
            // from calling itself.
            if (((object)key1 == null) || ((object)key2 == null))
            {
                return Object.Equals(key1, key2);
            }

            return key1.Equals(key2);
        }

        public static bool operator !=(Key key1, Key key2)
        {
            return !(key1 == key2);
        }
    }
}
