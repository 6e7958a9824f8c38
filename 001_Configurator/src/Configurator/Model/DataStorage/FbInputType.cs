/*
 * Says whether a block input is fed by a link or a constant.
 */
using Configurator.Model;
using Configurator.Model.DataStorage;
using Renlenor.Arm.Display.Interfaces;

namespace Configurator.Model.DataStorage
{
  public enum FbInputType
  {
    Link,
    Const
  }
}
