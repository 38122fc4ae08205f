/*
 * Binds the netCDF C library through P/Invoke and gathers the helpers the CF classes share:
 * mapping between CLR element types and nc_type codes, status checking, size and name conversion,
 * and typed hyperslab reads and writes. The static constructor installs a DLL resolver, so the
 * library is found under its Linux soname or under the plain name netcdf. Sync serializes calls
 * into the library: PutVara and GetVara take it themselves, while callers of the raw externs, such
 * as MetadataDictionary, lock around each call. KeepFromChildProcesses is a Linux-only helper that
 * marks a file's open descriptors close-on-exec.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Calsatra.NetCDF.CF
{
    /// <summary>
    /// P/Invoke declarations of the netCDF-4 C library (Debian package libnetcdf19; netcdf.dll on Windows).
    /// </summary>
    internal static class NetCDFInterop
    {
        /// <summary>
        /// Every DllImport below names this string, and it is the one name the resolver redirects.
        /// </summary>
        private const string Lib = "libnetcdf.so.19";

        /// <summary>The netCDF library is not thread-safe: every call into it holds this lock.</summary>
        internal static readonly object Sync = new object();

        /// <summary>
        /// These values mirror netcdf.h. NC_UNLIMITED given as a length to nc_def_dim makes a
        /// record dimension, and NC_GLOBAL as a varid addresses file-level attributes.
        /// </summary>
        internal const int NC_NOWRITE = 0x0000;
        internal const int NC_WRITE = 0x0001;
        internal const int NC_CLOBBER = 0x0000;
        internal const int NC_NETCDF4 = 0x1000;
        internal const int NC_GLOBAL = -1;
        internal const int NC_UNLIMITED = 0;
        /// <summary>
        /// NC_CHAR is index 2 in clrTypes. ToNcType refuses it because text attributes go through
        /// nc_put_att_text instead.
        /// </summary>
        internal const int NC_CHAR = 2;
        /// <summary>
        /// Name buffers need NC_MAX_NAME + 1 bytes for the terminating NUL.
        /// </summary>
        internal const int NC_MAX_NAME = 256;

        /// <summary>netCDF external types by CLR element type (index = nc_type).</summary>
        private static readonly Type[] clrTypes =
        {
            null, typeof(sbyte), typeof(char), typeof(short), typeof(int), typeof(float), typeof(double),
            typeof(byte), typeof(ushort), typeof(uint), typeof(long), typeof(ulong)
        };

        static NetCDFInterop()
        {
            // An assembly can have only one resolver, and a second call throws
            // InvalidOperationException. Returning IntPtr.Zero hands the name back to the default
            // probing, which is how "libc" for fcntl still loads.
            NativeLibrary.SetDllImportResolver(typeof(NetCDFInterop).Assembly, (name, assembly, path) =>
            {
                if (name != Lib)
                    return IntPtr.Zero;
                IntPtr handle;
                // The soname is tried first. Then comes the bare name "netcdf", which the
                // runtime's probing expands to platform file names such as netcdf.dll.
                if (NativeLibrary.TryLoad(Lib, assembly, path, out handle) || NativeLibrary.TryLoad("netcdf", assembly, path, out handle))
                    return handle;
                return IntPtr.Zero;
            });
        }

        internal static int ToNcType(Type clr)
        {
            // An enum maps through its underlying type, so an int-based enum is stored as netCDF
            // int, index 4.
            if (clr.IsEnum)
                clr = Enum.GetUnderlyingType(clr);
            int t = Array.IndexOf(clrTypes, clr);
            // -1 means the type is absent from the table (bool, DateTime, string, decimal), and 0
            // is the unused null slot. Both throw, as does char. Example: typeof(float) is found
            // at index 5, and 5 is returned.
            if (t <= 0 || t == NC_CHAR)
                throw new NotSupportedException("Type " + clr + " cannot be stored in a netCDF file.");
            return t;
        }

        internal static Type ToClrType(int ncType)
        {
            // Only codes 1 to 11 have a CLR type here. Any higher code, such as string or
            // user-defined types, throws. Code 2 gives char, so callers handle NC_CHAR before
            // calling this.
            if (ncType <= 0 || ncType >= clrTypes.Length)
                throw new NotSupportedException("netCDF type " + ncType + " is not supported.");
            return clrTypes[ncType];
        }

        internal static void Check(int status)
        {
            // Zero is success. Any other status becomes a plain Exception carrying the code and
            // the library's text. nc_strerror returns library-owned text, so nothing is freed
            // here.
            if (status != 0)
                throw new Exception("netCDF error " + status + ": " + Marshal.PtrToStringAnsi(nc_strerror(status)));
        }

        internal static nuint[] ToSize(int[] values)
        {
            var r = new nuint[values.Length];
            for (int i = 0; i < values.Length; i++)
                r[i] = (nuint)values[i];
            return r;
        }

        internal static string ToName(byte[] buffer)
        {
            // The name runs to the first NUL, or over the whole buffer if there is none.
            int n = Array.IndexOf(buffer, (byte)0);
            return Encoding.UTF8.GetString(buffer, 0, n < 0 ? buffer.Length : n);
        }

        /// <summary>Writes a hyperslab from a (pinned) array of any primitive or enum element type; netCDF converts to the variable's type.</summary>
        internal static void PutVara(int ncid, int varid, int[] start, int[] count, Array data)
        {
            // Pinning a rectangular array exposes its elements contiguously in row-major order,
            // which is the order netCDF uses for a hyperslab. data must hold at least the product
            // of count elements, because the library reads that many values from the pointer
            // without knowing the array's length.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                lock (Sync)
                    Check(Vara(true, Type.GetTypeCode(data.GetType().GetElementType()), ncid, varid, ToSize(start), ToSize(count), handle.AddrOfPinnedObject()));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>Reads a hyperslab into a (pinned) array of any primitive or enum element type.</summary>
        internal static void GetVara(int ncid, int varid, int[] start, int[] count, Array data)
        {
            // Same pinning and ordering rules as PutVara. The library converts from the variable's
            // stored type to the array's type, and a value that does not fit makes it report a
            // range error, which Check throws.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                lock (Sync)
                    Check(Vara(false, Type.GetTypeCode(data.GetType().GetElementType()), ncid, varid, ToSize(start), ToSize(count), handle.AddrOfPinnedObject()));
            }
            finally
            {
                handle.Free();
            }
        }

        private static int Vara(bool put, TypeCode code, int ncid, int varid, nuint[] start, nuint[] count, IntPtr p)
        {
            // Each CLR element type picks the typed put or get function whose C element type has
            // the same size and sign. That choice is what makes the raw pointer meaningful to the
            // library.
            switch (code)
            {
                case TypeCode.Double: return put ? nc_put_vara_double(ncid, varid, start, count, p) : nc_get_vara_double(ncid, varid, start, count, p);
                case TypeCode.Single: return put ? nc_put_vara_float(ncid, varid, start, count, p) : nc_get_vara_float(ncid, varid, start, count, p);
                case TypeCode.Int32: return put ? nc_put_vara_int(ncid, varid, start, count, p) : nc_get_vara_int(ncid, varid, start, count, p);
                case TypeCode.UInt32: return put ? nc_put_vara_uint(ncid, varid, start, count, p) : nc_get_vara_uint(ncid, varid, start, count, p);
                case TypeCode.Int16: return put ? nc_put_vara_short(ncid, varid, start, count, p) : nc_get_vara_short(ncid, varid, start, count, p);
                case TypeCode.UInt16: return put ? nc_put_vara_ushort(ncid, varid, start, count, p) : nc_get_vara_ushort(ncid, varid, start, count, p);
                case TypeCode.Byte: return put ? nc_put_vara_ubyte(ncid, varid, start, count, p) : nc_get_vara_ubyte(ncid, varid, start, count, p);
                case TypeCode.SByte: return put ? nc_put_vara_schar(ncid, varid, start, count, p) : nc_get_vara_schar(ncid, varid, start, count, p);
                case TypeCode.Int64: return put ? nc_put_vara_longlong(ncid, varid, start, count, p) : nc_get_vara_longlong(ncid, varid, start, count, p);
                case TypeCode.UInt64: return put ? nc_put_vara_ulonglong(ncid, varid, start, count, p) : nc_get_vara_ulonglong(ncid, varid, start, count, p);
                // Char, decimal, string, DateTime, bool and object arrays have no typed function
                // here.
                default: throw new NotSupportedException("Element type " + code + " cannot be stored in a netCDF file.");
            }
        }

        /// <summary>
        /// Marks the descriptors open on <paramref name="path"/> close-on-exec (Linux). HDF5 opens the file without
        /// O_CLOEXEC and holds an flock on it: a child process started meanwhile by any thread inherits the descriptor
        /// and keeps the lock after nc_close, so opening the file again fails with NetCDF: HDF error until the child ends.
        /// </summary>
        internal static void KeepFromChildProcesses(string path)
        {
            // The directory exists only on Linux-like systems. Elsewhere the call does nothing.
            if (!Directory.Exists("/proc/self/fd"))
                return;
            // Descriptor links in /proc hold absolute paths, so the path is made absolute for the
            // comparison. The match is by exact string, so a path reached through a symlink does
            // not match its resolved target.
            string full = Path.GetFullPath(path);
            foreach (string fd in Directory.GetFiles("/proc/self/fd"))
            {
                int number;
                if (int.TryParse(Path.GetFileName(fd), out number) && LinkTarget(fd) == full)
                    fcntl(number, F_SETFD, FD_CLOEXEC);
            }
        }

        private static string LinkTarget(string fd)
        {
            try
            {
                // For a /proc/self/fd entry, LinkTarget is the path the descriptor refers to. Only
                // IOException is caught, so any other exception propagates to the caller.
                return new FileInfo(fd).LinkTarget;
            }
            catch (IOException)
            {
                return null; // closed meanwhile by another thread: not the netCDF file, which is opened under Sync
            }
        }

        /// <summary>
        /// F_SETFD and FD_CLOEXEC take the values of Linux fcntl.h.
        /// </summary>
        private const int F_SETFD = 2;
        private const int FD_CLOEXEC = 1;

        /// <summary>
        /// Resolved by default probing, because the resolver only handles Lib.
        /// </summary>
        [DllImport("libc")] private static extern int fcntl(int fd, int cmd, int arg);

        [DllImport(Lib)] internal static extern IntPtr nc_strerror(int ncerr);
        /// <summary>
        /// The string parameters use the default DllImport marshalling of string arguments.
        /// </summary>
        [DllImport(Lib)] internal static extern int nc_create(string path, int cmode, out int ncid);
        [DllImport(Lib)] internal static extern int nc_open(string path, int mode, out int ncid);
        [DllImport(Lib)] internal static extern int nc_sync(int ncid);
        [DllImport(Lib)] internal static extern int nc_close(int ncid);
        [DllImport(Lib)] internal static extern int nc_inq(int ncid, out int ndims, out int nvars, out int ngatts, out int unlimdimid);
        /// <summary>
        /// unlimdimids must have room for every unlimited dimension. netCDF also accepts null here
        /// to fetch only the count.
        /// </summary>
        [DllImport(Lib)] internal static extern int nc_inq_unlimdims(int ncid, out int nunlimdims, int[] unlimdimids);
        [DllImport(Lib)] internal static extern int nc_def_dim(int ncid, string name, nuint len, out int dimid);
        /// <summary>
        /// Each byte[] name buffer must hold NC_MAX_NAME + 1 bytes, and the returned name is
        /// NUL-terminated.
        /// </summary>
        [DllImport(Lib)] internal static extern int nc_inq_dim(int ncid, int dimid, byte[] name, out nuint len);
        [DllImport(Lib)] internal static extern int nc_inq_dimlen(int ncid, int dimid, out nuint len);
        [DllImport(Lib)] internal static extern int nc_def_var(int ncid, string name, int xtype, int ndims, int[] dimids, out int varid);
        [DllImport(Lib)] internal static extern int nc_inq_var(int ncid, int varid, byte[] name, out int xtype, out int ndims, int[] dimids, out int natts);
        [DllImport(Lib)] internal static extern int nc_inq_attname(int ncid, int varid, int attnum, byte[] name);
        [DllImport(Lib)] internal static extern int nc_inq_att(int ncid, int varid, string name, out int xtype, out nuint len);
        [DllImport(Lib)] internal static extern int nc_put_att_text(int ncid, int varid, string name, nuint len, byte[] op);
        [DllImport(Lib)] internal static extern int nc_get_att_text(int ncid, int varid, string name, byte[] ip);
        [DllImport(Lib)] internal static extern int nc_put_att(int ncid, int varid, string name, int xtype, nuint len, IntPtr op);
        /// <summary>
        /// ip must point to room for every element of the attribute in its own type, because the
        /// library does no conversion or bounds check here.
        /// </summary>
        [DllImport(Lib)] internal static extern int nc_get_att(int ncid, int varid, string name, IntPtr ip);

        /// <summary>
        /// The typed hyperslab functions take start and count arrays with one entry per variable
        /// dimension, in dimension order.
        /// </summary>
        [DllImport(Lib)] private static extern int nc_put_vara_double(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_float(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_int(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_uint(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_short(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_ushort(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_ubyte(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_schar(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_longlong(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_put_vara_ulonglong(int ncid, int varid, nuint[] start, nuint[] count, IntPtr op);
        [DllImport(Lib)] private static extern int nc_get_vara_double(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_float(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_int(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_uint(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_short(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_ushort(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_ubyte(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_schar(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_longlong(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
        [DllImport(Lib)] private static extern int nc_get_vara_ulonglong(int ncid, int varid, nuint[] start, nuint[] count, IntPtr ip);
    }
}
