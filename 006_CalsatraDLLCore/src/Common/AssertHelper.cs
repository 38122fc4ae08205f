/*
 * Compares two instances of T member by member through reflection. It returns false at the first
 * public property or field whose value on x implements IComparable and compares unequal to the
 * matching value on y. A member whose x value is null or not IComparable is skipped, so only
 * comparable members decide the result.
 */
using System;
using System.Reflection;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// Assert helper : Helps to asset the objects
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class AssertHelper<T>
    {
         public static bool Compare(T x, T y)
        {
            var t = typeof(T);
            PropertyInfo[] properties = t.GetProperties();
            // The parameterless GetProperties and GetFields overloads return only public members.
            FieldInfo[] fields = t.GetFields();

            foreach (var property in properties)
            {
                if (property.GetValue(x, null) is IComparable val)
                {
                    if (val.CompareTo(property.GetValue(y, null)) != 0)
                    {
                        return false;
                    }
                }
            }
            foreach (var field in fields)
            {
                if (field.GetValue(x) is IComparable val)
                {
                    if (val.CompareTo(field.GetValue(y)) != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
