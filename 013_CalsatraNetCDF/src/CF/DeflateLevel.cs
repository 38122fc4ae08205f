/*
 * Named compression levels from 0 to 9, with Off as -1.
 */
namespace Calsatra.NetCDF.CF
{
	public enum DeflateLevel
	{
		Off = -1,
        Store = 0,
		Fastest = 1,
        Fast = 3,
		Normal = 5,
        Good = 7,
		Best = 9,
	}
}
