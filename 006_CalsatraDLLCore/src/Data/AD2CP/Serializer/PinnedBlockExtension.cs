/*
 * Pins a byte array, either raw or taken from a DataBlock, so that structures can be read straight
 * from its memory with Marshal. The wrapper holds a pinned GCHandle and the array's address. As<T>
 * reads a T at a byte offset from that address, and Dispose unpins the array. Callers should wrap
 * it in a using block so the array is not left pinned.
 */
using System;
using System.Runtime.InteropServices;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    internal static class PinnedBlockExtension
    {
        public static PinnedObjectWrapper PinBlock(this DataBlock data)
        {
            return new PinnedObjectWrapper(data.Data);
        }

        public static PinnedObjectWrapper PinBlock(this byte[] data)
        {
            return new PinnedObjectWrapper(data);
        }

        internal sealed class PinnedObjectWrapper : IDisposable
        {
            private GCHandle handle;
            private IntPtr ptr;

            public PinnedObjectWrapper(byte[] rawData)
            {
                handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                if (handle.IsAllocated)
                {
                    // The address is only set when pinning succeeded; otherwise it stays zero and
                    // As throws.
                    ptr = handle.AddrOfPinnedObject();
                }
            }

            public T As<T>(int offset = 0)
            {
                if (ptr == IntPtr.Zero)
                {
                    throw new NullReferenceException("PinnedObject object is null");
                }
                // The caller must keep offset plus the marshalled size of T within the array,
                // since the read goes directly to memory.
                return Marshal.PtrToStructure<T>(ptr + offset);
            }

            #region IDisposable functionality

            public void Dispose()
            {
                // A second Dispose returns here, and clearing the address first makes any later As
                // call throw instead of reading unpinned memory.
                if (!handle.IsAllocated) return;
                ptr = IntPtr.Zero;
                handle.Free();
            }

            #endregion IDisposable functionality
        }
    }
}
