using System;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// A first-in first-out ring buffer of fixed capacity.
    /// </summary>
    public class CircularBuffer<T>
    {
        private readonly T[] buffer;
        private int head;
        private int tail;

        /// <param name="capacity">Number of elements the buffer holds.</param>
        /// <param name="allowOverflow">When true the oldest elements are overwritten on overflow, otherwise Put throws.</param>
        public CircularBuffer(int capacity, bool allowOverflow)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException(nameof(capacity));

            buffer = new T[capacity];
            AllowOverflow = allowOverflow;
        }

        public bool AllowOverflow { get; }

        public int Capacity => buffer.Length;

        /// <summary>
        /// Number of elements in the buffer.
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// Elements are stored one at a time. Without overflow allowed, the exception comes when
        /// the buffer fills, after the elements before it were stored.
        /// </summary>
        public void Put(T[] src)
        {
            foreach (var item in src)
            {
                if (Size == Capacity)
                {
                    if (!AllowOverflow)
                        throw new InvalidOperationException("Buffer overflow.");

                    // Overwrite the oldest element: capacity 3 holding a, b, c and putting d
                    // leaves b, c, d.
                    head = (head + 1) % Capacity;
                    Size--;
                }

                buffer[tail] = item;
                tail = (tail + 1) % Capacity;
                Size++;
            }
        }

        /// <summary>
        /// Takes up to count elements into dst from offset; returns the number taken.
        /// </summary>
        public int Get(T[] dst, int offset, int count)
        {
            // Takes fewer than count when fewer are stored. dst must have room for them from
            // offset.
            var n = Math.Min(count, Size);
            for (var i = 0; i < n; i++)
            {
                dst[offset + i] = buffer[head];
                head = (head + 1) % Capacity;
            }
            Size -= n;
            return n;
        }
    }
}
