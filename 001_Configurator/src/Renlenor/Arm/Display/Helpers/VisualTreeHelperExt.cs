/*
 * Walks the WPF visual tree lazily: ChildrenEnum yields direct children, ChildrenEnumRecursive
 * builds a depth-first pre-order walk on it, and ParentOfType climbs ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Renlenor.Arm.Display.Helpers
{
    public static class VisualTreeHelperExt
    {
        public static IEnumerable<DependencyObject> ChildrenEnum(this DependencyObject o)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                yield return VisualTreeHelper.GetChild(o, i);
        }        

        public static IEnumerable<DependencyObject> ChildrenEnumRecursive(this DependencyObject o, Type[] skip = null)
        {
            foreach (var child in o.ChildrenEnum())
            {
                yield return child;
                // A child whose type equals or derives from a skip type is still yielded, but its
                // subtree is not entered.
                if (skip == null || skip.All(type2skip => !child.GetType().IsSubclassOf(type2skip) && child.GetType() != type2skip))
                    foreach (var enumer in child.ChildrenEnumRecursive(skip))
                        yield return enumer;
            }
        }

        public static T ParentOfType<T>(this DependencyObject o)
        {
            // The search starts at the parent, so o itself never matches; default(T) means no
            // ancestor of type T.
            for (var p = VisualTreeHelper.GetParent(o); p != null; p = VisualTreeHelper.GetParent(p))
                if (p is T)
                    return (T)(object)p;
            return default(T);
        }
    }
}
