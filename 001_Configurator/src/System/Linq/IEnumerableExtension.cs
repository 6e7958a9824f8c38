/*
 * Set-style helpers over sequences. Exclude filters one sequence by the keys found in another.
 * Update brings a collection in line with a new sequence by removing, replacing and adding items
 * under a caller-chosen equality. The shorter Update overloads pass null so the full version fills
 * in defaults, with SafeEquals as the default equality and updateComparer wrapping the chosen
 * equality for LINQ Except and Intersect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace System.Linq
{
    public static class IEnumerableExtension
    {
        /// <summary>
        /// Keeps the source items whose key does not occur among the exclude keys. With source keys
        /// 1, 2, 3 and exclude key 2, items 1 and 3 remain, and two source items sharing a kept key
        /// both stay.
        /// </summary>
        public static IEnumerable<sourceType> Exclude<sourceType, secondType, keyType>(
          this IEnumerable<sourceType> source, IEnumerable<secondType> exclude,
          Func<sourceType, keyType> sourceFunc, Func<secondType, keyType> excludeFunc)
        {
            var si = source.Select(i1 => sourceFunc(i1));
            var ex = exclude.Select(i2 => excludeFunc(i2));
            var exs1 = new HashSet<keyType>(si.Except(ex));
            var exs = source.Where(r => exs1.Contains(sourceFunc(r)));
            return exs.ToList();

        }

        /// <summary>
        /// Mutates and returns the same collection. With "what" keyed A, B and "with" keyed B, C: A
        /// is removed, B is replaced by updateFunc(old B, new B), which by default is the new B,
        /// and C is added. In a list the replaced item moves to the end because it is removed and
        /// added again.
        /// </summary>
        public static ICollection<T> Update<T>( ICollection<T> whatToUpdate, IEnumerable<T> updateWith, 
                                                Func<T, T, T> updateFunc, 
                                                Func<T, T, bool> equalityComparer)
        {
            //set defaults
            if (equalityComparer == null)
            {
                equalityComparer = (lh, rh) => lh.SafeEquals(rh);
            }

            if (updateFunc == null)
            {
                updateFunc = (_old, _new) => _new;
            }

            if (whatToUpdate == null && updateWith == null)
            {
                return null;
            }
            else if (updateWith == null)
            {
                return whatToUpdate;
            }
            
            IEqualityComparer<T> comparer = new updateComparer<T>(equalityComparer);

            //Elements which are in "what" are removed if they are not in "with"
            var deleted = whatToUpdate.Except(updateWith, comparer).ToList();

            //Elements which are not part of "what" will be added
            var added = updateWith.Except(whatToUpdate, comparer);

            //Elements which are part of "what" and "with" are updated
            var updated = whatToUpdate.Intersect(updateWith, comparer).ToList();

            foreach (var itemForRemove in deleted)
            {
                whatToUpdate.Remove(itemForRemove);
            }
            
            foreach (var item in updated)
            {
                try
                {
                    // Single throws when more than one item in updateWith matches, so such an item
                    // is left as it was.
                    var newItem = updateFunc(item, updateWith.Where(p => equalityComparer(p, item)).Single());
                    whatToUpdate.Remove(item);
                    whatToUpdate.Add(newItem);
                }
                catch (Exception)
                {
                    //ignore
                }
            }

            // added is evaluated lazily here, against the collection as it stands after the
            // removals and replacements.
            foreach (var item in added)
            {
                whatToUpdate.Add(item);
            }

            return whatToUpdate;
        }
        public static ICollection<T> Update<T>(ICollection<T> whatToUpdate, IEnumerable<T> updateWith)
        {
            return Update<T>(whatToUpdate, updateWith, null, null);
        }

        public static ICollection<T> Update<T>(ICollection<T> whatToUpdate, IEnumerable<T> updateWith, Func<T, T, T> updateFunc)
        {
            return Update<T>(whatToUpdate, updateWith, updateFunc, null);
        }
        
        public static ICollection<T> Update<T>(ICollection<T> whatToUpdate, IEnumerable<T> updateWith, Func<T, T, bool> compareFunc)
        {
            return Update<T>(whatToUpdate, updateWith, null, compareFunc);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static bool SafeEquals(this object lh, object rh)
        {
            if (lh == null)
            {
                return rh == null;
            }
            else
            {
                return rh == null ? false : lh.Equals(rh);
            }
        }


        private class updateComparer<T> : IEqualityComparer<T>
        {
            private Func<T, T, bool> func;

            public bool Equals(T x, T y)
            {
                return func(x, y);
            }

            public updateComparer(Func<T, T, bool> compareFunc)
            {
                func = compareFunc;
            }

            /// <summary>
            /// A constant hash puts every item in one bucket, so Except and Intersect call func for
            /// each pair.
            /// </summary>
            public int GetHashCode(T obj)
            {
                return 0; // func decides equality, the items' own hash codes do not follow it
            }
        }
    }
}
