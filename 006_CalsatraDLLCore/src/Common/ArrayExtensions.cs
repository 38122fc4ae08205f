using System;
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.Statistics;
namespace Calsatra.Core.Common
{
    /// <summary>
    /// Helpers for jagged, rectangular and any-rank arrays. The Array overloads read through
    /// GetValue and cast to T, so a value-type T must be the exact runtime element type or the
    /// unboxing cast throws.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Creates a non square jagged array
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static T[][] CreateJagged<T>(int x, int y)
        {
            // Each row is its own array, so writing into one row never changes another. x or y of
            // zero gives empty rows or no rows.
            var t = new T[x][];

            for (var i = 0; i < x; i++)
            {
                t[i] = new T[y];
            }

            return t;
        }

        /// <summary>
        /// Takes a 1D array and interprets as 2D row by row.
        /// </summary>
        /// <param name="arr">1d array</param>
        /// <param name="rank1Length">New length of the first dimension</param>
        /// <returns></returns>
        public static T[,] One2TwoDim<T>(this T[] arr, int rank1Length)
        {
            // Integer division, so trailing elements beyond rank1Length * rank2Length are not
            // copied, and rank1Length 0 throws DivideByZeroException. Example: 6 elements with
            // rank1Length 2 give a 2x3 array, and arr[4] lands at [1,1].
            var rank2Length = arr.Length / rank1Length;
            var returnArr = new T[rank1Length, rank2Length];
            int offset = 0;
            for (int i = 0; i < rank1Length; i++){
                for (int j = 0; j < rank2Length; j++){
                    returnArr[i, j] = arr[offset++];
                }
            }

            return returnArr;
        }

        /// <summary>
        /// Given a 2D array and a column index return the array in the column in a 1D array
        /// </summary>
        /// <typeparam name="T">Any type</typeparam>
        /// <param name="a">2D array</param>
        /// <param name="idx">Column Index</param>
        /// <returns>1D array</returns>
        public static T[] MC2V<T>(this Array a, int idx = 0)
        {
            // The array must have rank 2; GetValue(i, idx) throws for any other rank or for an idx
            // outside the second dimension.
            var rt = new T[a.GetLength(0)];
            for (int i=0;i<a.GetLength(0); i++)
            {
                rt[i] = (T)a.GetValue(i, idx);
            }
            return rt;
        }

        /// <summary>
        /// Given a 2D array and a row index return the array in the row in a 1D array
        /// </summary>
        /// <typeparam name="T">Any type</typeparam>
        /// <param name="a">2D array</param>
        /// <param name="idx">Row index</param>
        /// <returns>1D array</returns>
        public static T[] MR2V<T>(this Array a, int idx = 0)
        {
            // The array must have rank 2; idx selects from the first dimension and the result has
            // the length of the second.
            var rt = new T[a.GetLength(1)];
            for (int i=0; i< a.GetLength(1); i++)
            {
                rt[i] = (T)a.GetValue(idx, i);
            }
            return rt;
        }

        /// <summary>
        /// Given a 1D array return the first element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a">1D array</param>
        /// <returns>Genericly typed first element</returns>
        public static T MDS<T>(this Array a)
        {
            
            // Needs a rank 1 array with at least one element; an empty array throws.
            return (T)a.GetValue(0);
        }


        /// <summary>
        /// Adds one Rank to the multidimensional array at the position provided. If position is below 0, the dimension is added at the end of the array
        /// </summary>
        /// <typeparam name="T">any type</typeparam>
        /// <param name="a">Array to increase the rank</param>
        /// <param name="rankPos">Position of the new rank.</param>
        /// <returns></returns>
        public static Array AddRank<T>(this Array a, int rankPos = 0)
        {

            //creates a new int if with the new rank/dimension
            if (rankPos < 0) rankPos = a.Rank;
            // The new shape has length 1 at rankPos, with the old lengths around it. Example:
            // [3,4] with rankPos 1 gives [3,1,4], and rankPos -1 gives [3,4,1]. rankPos must lie
            // in 0..Rank.
            int[] newRankLength = new int[a.Rank + 1];
            int l = 0;
            for (int i = 0; i < a.Rank + 1; i++)
            {
                if (rankPos == i)
                {
                    newRankLength[i] = 1;
                }
                else
                {
                    // l is the source dimension; it lags i by one once the inserted position has
                    // been passed.
                    newRankLength[i] = a.GetLength(l);
                    l++;
                }
            }
            // The element type is typeof(T), not the source element type, so source values must be
            // assignable to T.
            var returnArray = Array.CreateInstance(typeof(T), newRankLength);
            //stores the indeces of the current array in the recursion 
            var idxArrayOld = new int[a.Rank];
            //stores the indeces of the new array in the recursion 
            var idxArrayNew = new int[returnArray.Rank];
            // didx at the inserted dimension is never written and stays 0, which is the only valid
            // index of a length 1 dimension.
            WriteRank<T>(a, returnArray, idxArrayOld, idxArrayNew, 0, 0, rankPos);
            return returnArray;
        }

        /// <summary>
        /// Walks the source dimensions recursively. sDim and dDim advance together, except at
        /// addDim, where only dDim moves on.
        /// </summary>
        private static void WriteRank<T>(Array src, Array dest, int[] sidx, int[] didx, int sDim, int dDim, int addDim)
        {
            // This check comes before the leaf test so that an inserted first or middle dimension
            // is skipped before copying. An inserted last dimension is never reached, because the
            // leaf ends the walk first.
            if (dDim == addDim)
            {
                //overjump to next dimension
                WriteRank<T>(src, dest, sidx, didx, sDim, dDim + 1, addDim);
                return;
            }
            if (sDim == src.Rank - 1)
            {
                for (int i = 0; i < src.GetLength(sDim); i++)
                {
                    sidx[sDim] = i;
                    didx[dDim] = i;
                    dest.SetValue(((T)src.GetValue(sidx)), didx);
                }
                return;
            }
            for (int i = 0; i < src.GetLength(sDim); i++)
            {
                sidx[sDim] = i;
                didx[dDim] = i;
                WriteRank<T>(src, dest, sidx, didx, sDim+1, dDim+1 , addDim);
            }
        }
        /// <summary>
        /// Reduces an array by one rank on position index. If the array has one rank only, the function returns the value on index, else it creates a new array with the reduced rank returns it as reduction of the type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="a"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static T ReduceRank<T>(this Array a, int index)
        {
            // For rank 1 the element itself is returned. Otherwise T must be the reduced array
            // type, such as double[,] taken from double[,,], or object or Array, or the final cast
            // throws.
            if (a.Rank == 1)
            {
                return (T)a.GetValue(index);
            }
            // Dimension 0 is dropped: [2,3,4] becomes [3,4], holding a[index,*,*].
            int[] newRankLength = new int[a.Rank - 1];
            for (int i = 0; i < a.Rank - 1; i++)
            {
                newRankLength[i] = a.GetLength(i + 1);
            }
            var returnArray = Array.CreateInstance(a.GetType().GetElementType(), newRankLength);
            //stores the indeces of the current array in the recursion 
            var idxArrayOld = new int[a.Rank];
            // The fixed first index is set once. The recursion starts at source dimension 1 and
            // destination dimension 0, so sdim always equals ddim + 1.
            idxArrayOld[0] = index;
            //stores the indeces of the new array in the recursion 
            var idxArrayNew = new int[returnArray.Rank];
            CopyArrayRank(a, ref idxArrayOld, returnArray, ref idxArrayNew, 1, 0);
            return (T)(object)returnArray;
        }
        private static void CopyArrayRank(Array src, ref int[] sidx, Array dest, ref int[] didx, int sdim, int ddim)
        {
            if (sidx.Length - 1 == sdim || didx.Length - 1 == ddim)
            {
                for (int i = 0; i < src.GetLength(sdim); i++)
                {
                    sidx[sdim] = i;
                    didx[ddim] = i;
                    dest.SetValue(src.GetValue(sidx), didx);
                }
                return;
            }
            for (int i = 0; i < src.GetLength(sdim); i++)
            {
                sidx[sdim] = i;
                didx[ddim] = i;
                CopyArrayRank(src, ref sidx, dest, ref didx, sdim + 1, ddim + 1);
            }
        }
        /// <summary>
        /// Returns the values of the array where each dimension with a given index is fixed to that index and eliminated. If all dimensions are fixed, the value at the corresponding possition is returned.
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="dimIndices">Index per dimension, null if the dimension is kept</param>
        /// <returns></returns>
        public static object GetValues(this Array arr, params int?[] dimIndices)
        {
            // dimIndices needs at least Rank entries. Example: for [2,3,4], (1,null,null) gives
            // the 3x4 array a[1,*,*], and (1,2,3) gives the single value a[1,2,3].
            var rank = arr.Rank;
            var newArrayIndex = new int[rank];
            //stores the length for the dimensions, where the dimension is not fixed. The list is indexed in the order of the old array
            var newSize = new List<int>();
            //stores the mapping between the dimension, where the dimension is not fixed and the old dimension, indexed in the order of the new array
            var rankMap = new Dictionary<int, int>();

            for (int i = 0; i < rank; i++)
            {
                if (dimIndices[i].HasValue)
                {
                    newArrayIndex[i] = dimIndices[i].Value;
                }
                else
                {
                    // Kept dimensions must start at 0, because the odometer in CopyArrayRank
                    // resets them to 0 when they wrap.
                    newArrayIndex[i] = 0;
                    newSize.Add(arr.GetLength(i));
                    // Maps the new dimension to the old one. For (1,null,null) this is 0→1 and
                    // 1→2.
                    rankMap.Add(newSize.Count - 1, i);
                }
            }
            // When every dimension is fixed, a boxed element is returned instead of an array, so
            // callers must check the result type.
            if (newSize.Count == 0)
            {
                return arr.GetValue(newArrayIndex);
            }
            var newArrayShape = newSize.ToArray();
            return CopyArrayRank(arr, newArrayIndex, newArrayShape, rankMap);
        }

        /// <summary>
        /// Transforms a array given by AxB to an array given by BxA
        /// </summary>
        /// <typeparam name="T">Type of the array</typeparam>
        /// <param name="a">Array to transform</param>
        /// <returns></returns>
        public static T[,] Transform<T>(this T[,] a)
        {
            // A 2x3 input gives a 3x2 output with result[j,i] = a[i,j].
            var returnArray = new T[a.GetLength(1), a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++)
            {
                for (int j = 0; j < a.GetLength(1); j++)
                {
                    returnArray[j, i] = a[i, j];
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Removes the unessecary dimensions in the array. If the array has one rank only, the value at the corresponding index is return.
        /// Else, if a dimension is of length one, it will be eliminated
        /// 
        /// </summary>
        /// <param name="arr">The array to reduce the rank</param>
        /// <returns></returns>
        public static object RemoveRedundantDims(this Array arr){
            // Example: [1,3,1,4] becomes [3,4]. Dimensions of length 0 are kept, because only a
            // length of exactly 1 counts as redundant.
            var rank = arr.Rank;
            //stores the length for the dimensions, where the dimension is not fixed. The list is indexed in the order of the old array
            var newSize = new List<int>();
            //stores the mapping between the dimension, where the dimension is not fixed and the old dimension, indexed in the order of the new array
            var rankMap = new Dictionary<int, int>();

            for (int i = 0; i < rank; i++)
            {
                if (arr.GetLength(i) != 1)
                {
                    newSize.Add(arr.GetLength(i));
                    rankMap.Add(newSize.Count - 1, i);
                }
            }
            // The input instance itself is returned, not a copy, so changes to the result also
            // change arr.
            if (newSize.Count == rank)
            {
                return arr;
            }
            if (newSize.Count == 0)
            {
                // With every length equal to 1, the all-zero index is the only element.
                return arr.GetValue(new int[rank]);
            }
            var newArrayIndex = new int[rank];
            var newArrayShape = newSize.ToArray();
            return CopyArrayRank(arr, newArrayIndex, newArrayShape, rankMap);
        }

        /// <summary>
        /// Copies the values of the source array, starting at the start index, into a new array of the given shape. The 
        /// rank map is a dictionary used to map the new indices to the old index position
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sourceStartIndex"></param>
        /// <param name="newArrayShape"></param>
        /// <param name="rankMap"></param>
        /// <returns></returns>
        private static Array CopyArrayRank(Array source, int[] sourceStartIndex, int[] newArrayShape, Dictionary<int, int> rankMap)
        {
            // Odometer copy in row-major order: the last new dimension counts fastest, and each
            // step is mirrored into the source index through rankMap. Fixed source dimensions are
            // never touched, and sourceStartIndex is changed in place.
            var iidx = new int[newArrayShape.Length];
            var returnArray = Array.CreateInstance(source.GetType().GetElementType(), newArrayShape);
            for (int i = 0; i < returnArray.Length; i++)
            {
                returnArray.SetValue(source.GetValue(sourceStartIndex), iidx);
                int p = iidx.Length;
                while (--p >= 0)
                {
                    iidx[p]++;
                    sourceStartIndex[rankMap[p]]++;
                    if (iidx[p] < newArrayShape[p])
                    {
                        break;
                    }
                    iidx[p] = 0;
                    // Resetting to 0 rather than to the start value is why kept dimensions must
                    // begin at 0.
                    sourceStartIndex[rankMap[p]] = 0;
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Flattens a jagged array. The array is assumed to be of square shape, e.g. one jagged row. If the shape is not square shaped, the first rank will be flatten the matrix.
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static T[] Flatten<T>(this T[][] arr)
        {
            // Rows are padded to the longest row, so shorter rows leave default(T) gaps. Example:
            // rows of length 2 and 3 give 6 elements, and index 2 stays default. An empty outer
            // array makes Max throw.
            int maxL = arr.Max(x => x.Length);
            var flattend = new T[arr.Length * maxL];
            for (int i = 0; i < arr.Length; i++)
                for (int j = 0; j < arr[i].Length; j++)
                {
                    flattend[i * maxL + j] = arr[i][j];
                }
            return flattend;
        }

        public static T[][] ToJagged<T>(this T[] arr)
        {
            // Only perfect squares are accepted. Example: 9 elements give 3x3, and 8 throws.
            var size = (int) Math.Sqrt(arr.Length);
            if (size * size != arr.Length)
            {
                throw  new ArgumentException("value is not square matrix");
            }

            var rt = new T[size][];
            for (var i = 0; i < size; i++)
            {
                rt[i] = new T[size];
                for (var j = 0; j < size; j++)
                {
                    rt[i][j] = arr[i*size + j];
                }
            }

            return rt;
        }

        /// <summary>
        /// Flattens an array
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static T[] Flatten<T>(this Array a)
        {
            // Row-major order, last index fastest. Example: for [2,3] the order is a[0,0], a[0,1],
            // a[0,2], a[1,0], …
            var flattend = new T[a.Length];
            int flatIdx = 0;
            var aidx = new int[a.Rank];
            FlattenRank<T>(flattend, ref flatIdx, aidx, a, 0);
            return flattend;
        }

        private static void FlattenRank<T>(T[] flattened, ref int flatIdx, int[] aidx, Array a, int dim)
        {
            for (int i = 0; i < a.GetLength(dim); i++)
            {
                aidx[dim] = i;
                // The last dimension is the leaf; lower dimensions recurse.
                if (dim + 1 == a.Rank)
                {
                    flattened[flatIdx++] = (T)a.GetValue(aidx);
                }
                else
                {
                    FlattenRank<T>(flattened, ref flatIdx, aidx, a, dim + 1);
                }
            }
        }

        /// <summary>
        /// Flattens an array by counting the last index first to the first index. This is !not! equivalent to transposing the array first and flattening it.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static T[] FlattenInverse<T>(this Array a)
        {
            var flattend = new T[a.Length];
            int flatIdx = 0;
            var aidx = new int[a.Rank];
            // The first index counts fastest. Example: for [2,3] the order is a[0,0], a[1,0],
            // a[0,1], a[1,1], …
            FlattenRankInverse<T>(flattend, ref flatIdx, aidx, a, a.Rank - 1);
            return flattend;
        }

        private static void FlattenRankInverse<T>(T[] flattened, ref int flatIdx, int[] aidx, Array a, int dim)
        {
            for (var i = 0; i < a.GetLength((dim)); i++)
            {
                aidx[dim] = i;
                if (dim == 0)
                {
                    flattened[flatIdx++] = (T)a.GetValue(aidx);
                }
                else
                {
                    FlattenRankInverse<T>(flattened, ref flatIdx, aidx, a, dim - 1);
                }
            }
        }
        
        /// <summary>
        /// Offsetted mean
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The mean</returns>
        public static double Mean(this double[] data, int offset, int count)
        {
            double mean=0;
            // Sums the range [offset, offset+count). A count of 0 gives 0/0, which is NaN.
            for (int i = offset; i < count+offset; i++)
            {
                mean += data[i];
            }
            return mean / count;
        }

        /// <summary>
        /// Offsetted mean
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The mean</returns>
        public static double Mean(this int[] data, int offset, int count)
        {
            double mean = 0;
            for (int i = offset; i < count + offset; i++)
            {
                // The sum is kept as a double, so large int ranges do not overflow an integer.
                mean += data[i];
            }
            return mean / count;
        }

        /// <summary>
        /// Offsetted mean
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The mean</returns>
        public static double Mean(this byte[] data, int offset, int count)
        {
            double mean = 0;
            for (int i = offset; i < count + offset; i++)
            {
                mean += data[i];
            }
            return mean / count;
        }

        /// <summary>
        /// Offsetted Variance
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The variance</returns>
        public static double Var(this byte[] data, int offset, int count)
        {
            // Population variance, divided by count rather than count-1. Example: {1,3} has mean 2
            // and variance 1.
            double mean = data.Mean(offset, count);
            double var = 0;
            for (int i = offset; i < count + offset; i++)
            {
                var += (data[i]- mean) * (data[i] - mean);
            }
            return var / count;
        }

        /// <summary>
        /// Offsetted Variance
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The variance</returns>
        public static double Var(this int[] data, int offset, int count)
        {
            double mean = data.Mean(offset, count);
            double var = 0;
            for (int i = offset; i < count + offset; i++)
            {
                var += (data[i] - mean) * (data[i] - mean);
            }
            return var / count;
        }

        /// <summary>
        /// Offsetted Variance
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The variance</returns>
        public static double Var(this double[] data, int offset, int count)
        {
            double mean = data.Mean(offset, count);
            double var = 0;
            for (int i = offset; i < count + offset; i++)
            {
                var += (data[i] - mean) * (data[i] - mean);
            }
            return var / count;
        }

        /// <summary>
        /// Offsetted StdDev
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The standard deviation</returns>
        public static double StdDev(this byte[] data, int offset, int count)
        {
            // The square root of the population variance, so it is NaN for an empty range.
            return Math.Sqrt(data.Var(offset, count));
        }

        /// <summary>
        /// Offsetted StdDev
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The standard deviation</returns>
        public static double StdDev(this int[] data, int offset, int count)
        {
            return Math.Sqrt(data.Var(offset, count));
        }

        /// <summary>
        /// Offsetted StdDev
        /// </summary>
        /// <param name="data">The datap</param>
        /// <param name="offset">The offset in the data array</param>
        /// <param name="count">Number of elements to consider</param>
        /// <returns>The standard deviation</returns>
        public static double StdDev(this double[] data, int offset, int count)
        {
            return Math.Sqrt(data.Var(offset, count));
        }


        /// <summary>
        /// Non-Offsetted Variance
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The variance</returns>
        public static double Var(this int[] data)
        {
            // An empty array gives NaN, through 0/0 in Mean and Var.
            return data.Var(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted Variance
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The variance</returns>
        public static double Var(this byte[] data)
        {
            return data.Var(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted Variance
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The variance</returns>
        public static double Var(this double[] data)
        {
            return data.Var(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted StdDev
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The standard deviation</returns>
        public static double StdDev(this int[] data)
        {
            return data.StdDev(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted StdDev
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The standard deviation</returns>
        public static double StdDev(this byte[] data)
        {
            return data.StdDev(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted StdDev
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The standard deviation</returns>
        public static double StdDev(this double[] data)
        {
            return data.StdDev(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted mean
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The mean</returns>
        public static double Mean(this int[] data)
        {
            return data.Mean(0, data.Length);
        }

        /// <summary>
        /// Non-Offsetted mean
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The mean</returns>
        public static double Mean(this byte[] data)
        {
            return data.Mean(0, data.Length);
        }

        
        /// <summary>
        /// Non-Offsetted mean
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>The mean</returns>
        public static double Mean(this double[] data)
        {
            return data.Mean(0, data.Length);
        }

        /// <summary>
        /// Takes an array of type T and creates an output array of type R by using the conversion function passed to the convert function
        /// </summary>
        /// <typeparam name="T">The input type</typeparam>
        /// <typeparam name="R">The output type</typeparam>
        /// <param name="arr">Input array</param>
        /// <param name="conv">conversion function</param>
        /// <returns></returns>
        public static Array Convert<T,R>(this Array arr, Func<T, R> conv)
        {
            // The result keeps the source shape, with element type R.
            int[] dimLen = new int[arr.Rank];
            for (var i = 0; i < dimLen.Length; i++)
            {
                dimLen[i] = arr.GetLength(i);
            }
            var newArr = Array.CreateInstance(typeof(R), dimLen);
            var idx = new int[arr.Rank];
            // conv runs once per element, in row-major order. After the last element the odometer
            // wraps back to all zeros.
            for (var i = 0; i < arr.Length; i++)
            {
                newArr.SetValue(conv((T)arr.GetValue(idx)), idx);
                var p = idx.Length;
                while (--p >= 0)
                {
                    idx[p]++;
                    if (idx[p] < arr.GetLength(p))
                    {
                        break;
                    }
                    idx[p] = 0;
                }
            }
            return newArr;
        }

        /// <summary>
        /// Index of the largest value (the first one when several are equal), -1 for an empty array.
        /// </summary>
        public static int MaxIndex(this byte[] data)
        {
            var index = -1;
            for (var i = 0; i < data.Length; i++)
            {
                // The strict comparison keeps the first of equal maxima.
                if (index < 0 || data[i] > data[index])
                {
                    index = i;
                }
            }
            return index;
        }
    }
}
