/*
 * Keeps a locked list of handlers for one named event and, on Raise, calls them along the route
 * that Strategy selects. Strict calls each handler with the original source. Bubble climbs from
 * the original source through its visual parents. Tunneling walks the same chain from the root
 * down. In the two routed modes, only handlers whose Target is the current element are called.
 * Raise returns Args.Handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renlenor.Arm.Display
{
    public class CustomRoutedEvent
    {
        readonly object nlocker = new object();
        List<CustomRoutedEventHandler> notifiers = new List<CustomRoutedEventHandler>();

        public CustomRoutedEvent(Type ownerType, string eventName, Type eventArgsType, RoutedEventStrategy strategy)
        {
            EventName = eventName;
            EventArgsType = eventArgsType;
            Strategy = strategy;
            OwnerType = ownerType;
        }

        public string EventName { get; private set; }

        public Type EventArgsType { get; private set; }

        public RoutedEventStrategy Strategy { get; private set; }

        public Type OwnerType { get; private set; }

        /// <summary>
        /// Any exception a handler throws is swallowed, so one failing handler does not stop the
        /// rest of the route. Derived classes can override this to change how each handler is
        /// invoked.
        /// </summary>
        protected virtual void Call(CustomRoutedEventHandler h, System.Windows.DependencyObject s, CustomRoutedEventArgs a)
        {
            try
            {
                h.Invoke(s, a);
            }
            catch (Exception)
            {
            }
        }

        public bool Raise(CustomRoutedEventArgs Args)
        {
            lock (nlocker)
            {
                // The snapshot is iterated instead of the list itself. The lock is reentrant, so a
                // handler that subscribes or unsubscribes on this thread would otherwise change
                // the list during enumeration.
                CustomRoutedEventHandler[] h = notifiers.ToArray();

                switch (Strategy)
                {
                    case RoutedEventStrategy.Strict:
                        foreach (CustomRoutedEventHandler k in h)
                        {
                            Call(k, Args.OriginalSource, Args);
                        }
                        break;

                    case RoutedEventStrategy.Bubble:
                        System.Windows.DependencyObject src = Args.OriginalSource;
                        // Handled is tested only before each level. Setting it stops the climb,
                        // but the remaining handlers on the same element still run. If it is
                        // already true on entry, no handler runs. For C under P under root R, the
                        // order is C, P, R.
                        while (src != null && !Args.Handled)
                        {
                            var b = h.Where(sx => sx.Target == src);
                            foreach (CustomRoutedEventHandler k in b)
                            {
                                Call(k, src, Args);
                            }
                            src = System.Windows.Media.VisualTreeHelper.GetParent(src);
                        }
                        break;

                    case RoutedEventStrategy.Tunneling:
                        List<System.Windows.DependencyObject> tunel = new List<System.Windows.DependencyObject>();
                        System.Windows.DependencyObject s = Args.OriginalSource;
                        while (s != null)
                        {
                            // Inserting at index 0 puts the root first, so for C under P under R
                            // the list becomes R, P, C.
                            tunel.Insert(0, s);
                            s = System.Windows.Media.VisualTreeHelper.GetParent(s);
                        }

                        foreach (System.Windows.DependencyObject o in tunel)
                        {
                            var b = h.Where(sx => sx.Target == o);
                            foreach (CustomRoutedEventHandler k in b)
                            {
                                Call(k, o, Args);
                            }
                            // Handled is tested after each element here, so a raise that arrives
                            // already handled still runs the root's handlers before stopping.
                            if (Args.Handled)
                                break;
                        }
                        break;
                }
            }
            return Args.Handled;
        }

        public void Subscribe(CustomRoutedEventHandler routedEventHandler)
        {
            lock (nlocker)
                notifiers.Add(routedEventHandler);
        }

        /// <summary>
        /// Subscribe allows duplicates, so a handler added twice is called twice; Remove drops only
        /// its first occurrence.
        /// </summary>
        public void Unsubscribe(CustomRoutedEventHandler routedEventHandler)
        {
            lock (nlocker)
                notifiers.Remove(routedEventHandler);
        }
    }
}
