/*
 * Event arguments carrying the element that started an event and a Handled flag that handlers can
 * set; the generic form only narrows the constructor argument type.
 */
using System.Windows;

namespace Renlenor.Arm.Display
{
    public class CustomRoutedEventArgs
    {
        public CustomRoutedEventArgs(DependencyObject originalSource)
        {
            OriginalSource = originalSource;
        }

        public DependencyObject OriginalSource { get; private set; }

        public bool Handled { get; set; }
    }

    public class CustomRoutedEventArgs<TOwner> : CustomRoutedEventArgs where TOwner : DependencyObject
    {
        public CustomRoutedEventArgs(TOwner originalSource) : base(originalSource)
        {
        }
    }
}
