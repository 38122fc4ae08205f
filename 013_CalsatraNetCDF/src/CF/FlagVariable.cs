using System;

namespace Calsatra.NetCDF.CF
{
    /// <summary>A CF flag variable: bit fields of the enum <typeparamref name="TEnum"/> (flag_masks, flag_meanings).</summary>
    public class FlagVariable<TEnum> where TEnum : struct, Enum
    {
        internal FlagVariable(Variable variable)
        {
            VarObj = variable;
        }

        public Variable VarObj { get; private set; }

        public void Append(Array data)
        {
            VarObj.Append(data);
        }

        /// <summary>The flags of a hyperslab, as an array of <typeparamref name="TEnum"/> shaped <paramref name="shape"/>.</summary>
        public Array GetData(int[] origin, int[] shape)
        {
            return VarObj.Read(origin, shape, shape, typeof(TEnum));
        }
    }
}
