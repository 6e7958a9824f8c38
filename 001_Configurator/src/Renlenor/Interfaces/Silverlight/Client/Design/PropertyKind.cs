/*
 * How a published property is backed: unknown, a reflected PropertyInfo, or a WPF
 * DependencyProperty.
 */
namespace Renlenor.Interfaces.Silverlight.Client.Design
{
  public enum PropertyKind
  {
    Unknown,
    PropertyInfo,
    DependencyProperty
  }
}
