/*
 * Handler delegate for property changes that carry a PropertyOldValueChanged argument.
 */
using System.Xml.Serialization;

namespace Renlenor.Controls.SchemeEditor
{
  public delegate void PropertyValueChange(object sender, PropertyOldValueChanged e);

}
