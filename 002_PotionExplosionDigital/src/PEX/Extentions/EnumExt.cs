/*
 * Returns every value of an enum type T as a typed array.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace PEX.Extentions
{
    public static class EnumExt
    {
        public static T[] GetValues<T>()
        {
            return (T[])System.Enum.GetValues(typeof(T));
        }
    }


}
