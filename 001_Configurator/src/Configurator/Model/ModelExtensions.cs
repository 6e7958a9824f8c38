/*
 * Converts arrays of any rank to and from a flat dictionary keyed by long, and formats them as
 * nested bracketed text. The recursive helpers visit every element by filling a shared index
 * buffer one dimension at a time, with the last dimension innermost. ToDictionary writes a header
 * of rank, element type code and per-dimension lengths, then the elements keyed by GetKey.
 * FromDblDictionary reads that header back and places each element with ReverseKey, the inverse of
 * GetKey.
 */
using Renlenor.Arm.Converters;
using Renlenor.Controls.SchemeEditor;
using Renlenor.Interfaces.ChangeTracker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Configurator.Model
{
    public class Indice
    {
        public int Lo { get; private set; }
        public int Hi { get; private set; }

        public Indice(int lo, int hi)
        {
            if (Lo > Hi)
            {
                var t = Lo;
                Lo = Hi;
                Hi = t;
            }
            Lo = lo;
            Hi = hi;
        }

        public Indice Clone()
        {
            return new Indice(Lo, Hi);
        }

        /// <summary>
        /// A length becomes a zero-based range: 5 gives 0…4, and 0 gives the empty range 0…-1.
        /// </summary>
        public static implicit operator Indice(int len)
        {
            return new Indice(0, len - 1);
        }
    }


    public static class ArrayExtender
    {
        /// <summary>
        /// Header keys that come before the lengths: key 0 holds the rank and key 1 the element
        /// type code.
        /// </summary>
        const int arrayheadersize = 2;
        public static Indice[] GetIndices(this Array a)
        {
            if (a == null) return new Indice[0];
            var result = new Indice[a.Rank];
            for (var i = 0; i < a.Rank; i++)
            {
                result[i] = new Indice(a.GetLowerBound(i), a.GetUpperBound(i));
            }
            return result;
        }

        private static string ArrayToString(this Array a, bool hex = false)
        {
            if (a == null) return string.Empty;
            var ArrayIndices = GetIndices(a);
            var indices = new int[a.Rank];
            return "["+ArrayToStringSingle(a, 0, ArrayIndices, indices, hex)+"]";
        }

        /// <summary>
        /// Outer dimensions wrap each sub-result in brackets and the last dimension lists the
        /// elements. The indices array is shared and overwritten in place, with each level setting
        /// only its own slot. For example {{1,2},{3,4}} gives "[1, 2], [3, 4]", which ArrayToString
        /// wraps as "[[1, 2], [3, 4]]".
        /// </summary>
        private static string ArrayToStringSingle(Array a, int p, Indice[] ArrayIndices, int[] indices, bool hex = false)
        {
            string result = string.Empty;
            if (p < a.Rank-1) 
            {
                for (int i = ArrayIndices[p].Lo; i <= ArrayIndices[p].Hi; i++)
                {
                    indices[p] = i;
                    result = result + "[" + ArrayToStringSingle(a, p+1, ArrayIndices, indices, hex) + "]" + (i < ArrayIndices[p].Hi ? ", " : "") ;
                }
            }
            else 
            {
                for (int i = ArrayIndices[p].Lo; i <= ArrayIndices[p].Hi; i++)
                {
                    indices[p] = i;
                    // Hex output converts each element to int, so 255 becomes FF; an element that
                    // can't be converted makes Convert.ChangeType throw.
                    result += (hex ? ((int)Convert.ChangeType(a.GetValue(indices), typeof(int))).ToString("X") : a.GetValue(indices)) + (i < ArrayIndices[p].Hi ? ", " : "");
                }
            }
            return result;
        }


        public static string ToStringDim(this Array a, bool hex=false)
        {
            string result = string.Empty;
            if (a != null)
            {
                var indices = GetIndices(a);
                foreach (var i in indices) result += string.Format("{0}…{1}, ", i.Lo, i.Hi);
                // Substring drops the trailing ", " left by the loop, so an int[2,3] gives "Int32
                // [0…1, 0…2] = ". Rank is at least one, so those two characters always exist.
                result = a.GetType().GetElementType().Name + " [" + result.Substring(0, result.Length - 2) + "] = ";
                result += ArrayToString(a, hex);
                return result;
            }
            return result;
        }

        /// <summary>
        /// ToT receives boxed values: the rank, the element TypeCode, each length, then each
        /// element. A null array gives null rather than an empty dictionary.
        /// </summary>
        public static Dictionary<long, T> ToDictionary<T>(this Array a, Func<object, T> ToT)
        {
            if (a == null) return null;
            var d = new Dictionary<long, T>();
            d.Add(0, ToT(a.Rank));
            d.Add(1, ToT(Type.GetTypeCode(a.GetType().GetElementType())));
            var Indices = GetIndices(a);
            for (var i = 0; i < a.Rank; i++)
            {
                // For int[2,3], key 2 holds 2 and key 3 holds 3, so element keys start at 4.
                d.Add(arrayheadersize + i, ToT(Indices[i].Hi - Indices[i].Lo + 1));
            }
            var indices = new int[a.Rank];
            CopyArrayToDictionary(a, Indices, 0, indices, ToT, ref d);
            return d;
        }

        private static void CopyArrayToDictionary<T>(Array a, Indice[] arrayIndices, int p, int[] indices, Func<object, T> ToT, ref Dictionary<long, T> d)
        {
            if (p < a.Rank - 1)
            {
                for (int i = a.GetLowerBound(p); i <= a.GetUpperBound(p); i++)
                {
                    indices[p] = i;
                    CopyArrayToDictionary(a, arrayIndices, p + 1, indices, ToT, ref d);
                }
            }
            else
            {
                for (int i = a.GetLowerBound(p); i <= a.GetUpperBound(p); i++)
                {
                    indices[p] = i;
                    d.Add(GetKey(indices, arrayIndices), ToT(a.GetValue(indices)));
                }
            }
        }

        /// <summary>
        /// Creates an array from dictionary.
        /// </summary>
        public static Array FromDblDictionary<T>(this Dictionary<long, T> d, Func<T, int> ToInt)
        {
            // A missing header key, an unknown type code or an element that can't be converted is
            // caught below and yields null.
            if (d == null) return null;
            try
            {
                int rank = ToInt(d[0]); // first value of the dictionary contains rank of array
                var typecode = ToInt(d[1]);
                TypeCode tc = (TypeCode)typecode;
                var type = tc.GetTypeObject();
                int[] lengthes = new int[rank];
                for (var i = arrayheadersize; i < rank + arrayheadersize; i++)
                {
                    lengthes[i - arrayheadersize] = ToInt(d[i]);
                }
                // Creating the array from lengths alone gives zero-based dimensions, so the
                // original lower bounds aren't restored. Positions still match because GetKey
                // stored them relative to Lo.
                var result = Array.CreateInstance(type, lengthes);
                foreach (var p in d.Where(p => p.Key >= rank + arrayheadersize)) result.SetValue(Convert.ChangeType(p.Value, type), ReverseKey(p.Key, lengthes));
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Removes the header offset, then peels off indices with the first dimension varying
        /// fastest. For example, key 9 with lengths [2,3] becomes 5, then 5%2=1 and 2%3=2, giving
        /// [1,2].
        /// </summary>
        private static int[] ReverseKey(long p, int[] lengthes)
        {
            var result = new int[lengthes.Length];
            p -= (lengthes.Length + arrayheadersize);
            for (var i = 0; i < lengthes.Length; i++)
            {
                result[i] = (int)(p % lengthes[i]);
                p /= lengthes[i];
            }
            return result;
        }
        private static long GetKey(int[] indices, Indice[] arrayIndices)
        {
            long result = 0;
            long multiplier = 1;
            for (int i = 0; i < indices.Length; i++)
            {
                // The first dimension varies fastest: in an int[2,3], element [1,2] gives 1*1 +
                // 2*2 = 5, and adding the offset 4 below makes key 9.
                result += (indices[i] - arrayIndices[i].Lo) * multiplier;
                multiplier *= arrayIndices[i].Hi - arrayIndices[i].Lo + 1;
            }
            result += (arrayheadersize + arrayIndices.Length); // do not overlap indices n<2!
            return result;
        }
    }
}
