/*
 * Mouse buttons are bit flags that can be combined (Left | Right gives 3); the file also declares
 * routing strategies for custom events and generic and plain handler delegates.
 */
using System;
using System.Windows;

namespace Renlenor.Arm.Display
{
  [Flags] public enum MouseButtons { None = 0, Left = 1, Right = 2, Middle = 4 }

  public enum RoutedEventStrategy { Strict, Bubble, Tunneling }

  public delegate void CustomRoutedEventHandler<OwnerType, ArgType>(DependencyObject sender, CustomRoutedEventArgs<OwnerType> e) where OwnerType: DependencyObject;
  public delegate void CustomRoutedEventHandler(DependencyObject sender, CustomRoutedEventArgs e);
}
