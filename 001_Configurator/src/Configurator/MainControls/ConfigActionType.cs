/*
 * Lists the configuration actions a caller can request: none, save or write.
 */
namespace Configurator.MainControls
{
  public enum ConfigActionType
  {
    None,
    Save,
    Write
  }
}
