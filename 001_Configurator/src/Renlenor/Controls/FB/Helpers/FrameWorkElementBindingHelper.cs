/*
 * Provides extension methods that bind a FrameworkElement's dependency property in code to a
 * property path on an explicit source object, and that remove such a binding again.
 */
using System.Windows;
using System.Windows.Data;

namespace Renlenor.Controls.FB.Helpers
{
    public static class FrameWorkElementBindingHelper
    {
        public static void CreateBinding(this FrameworkElement fe, DependencyProperty property,
                                         object source, string BindingName,
                                         BindingMode direction)
        {
            // BindingName is a property path evaluated on source, not on the element's
            // DataContext.
            var binding = new Binding(BindingName);
            binding.Source = source;
            binding.Mode = direction;
            fe.SetBinding(property, binding);
        }

        public static void ClearBinding(this FrameworkElement fe, DependencyProperty dp)
        {
            // ClearValue removes the local value, including a binding set by CreateBinding, so the
            // property falls back to style or default values.
            fe.ClearValue(dp);
        }
    }
}
