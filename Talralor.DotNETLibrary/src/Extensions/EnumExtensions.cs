/*
 * Treats enum values as int bit masks by unboxing both operands to int. Has and Is compare them
 * and return false if a cast fails. Add and Remove combine them into a T and wrap any failure in
 * ArgumentException.
 */
namespace Talralor.DotNETLibrary.Extensions
{
    using System;

    /// <summary>
    /// Provides functions to interpret enumerations comparable to bitmasks.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// True when every bit of value is set. 6 with 2 gives 6 &amp; 2 = 2, true; 6 with 3 gives
        /// 2, false. A value of 0 is true whenever the casts succeed.
        /// </summary>
        public static bool Has<T>(this Enum type, T value)
        {
            try
            {
                return ((int)(object)type & (int)(object)value) == (int)(object)value;
            }
            catch
            {
                return false;
            }
        }

        public static bool Is<T>(this Enum type, T value)
        {
            try
            {
                return (int)(object)type == (int)(object)value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 4 | 1 gives 5, which is then unboxed to T, so T must accept unboxing from int.
        /// </summary>
        public static T Add<T>(this Enum type, T value)
        {
            try
            {
                return (T)(object)((int)
                                       (object)type | (int)
                                       (object)value);
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Could not append value from enumerated type '{typeof(T).Name}'.", e);
            }
        }

        /// <summary>
        /// 5 &amp; ~1 gives 4: the bits of value are cleared and the rest are kept.
        /// </summary>
        public static T Remove<T>(this Enum type, T value)
        {
            try
            {
                return (T)(object)((int)
                                       (object)type & ~(int)
                                       (object)value);
            }
            catch (Exception e)
            {
                throw new ArgumentException($"Could not remove value from enumerated type '{typeof(T).Name}'.", e);
            }
        }
    }
}
