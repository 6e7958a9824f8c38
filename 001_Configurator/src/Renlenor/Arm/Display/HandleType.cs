namespace Renlenor.Arm.Display
{
  public enum HandleType
  {
    TL,//Top-Left - верхняя левая точка
    T,
    TR,
    R,
    BR,
    B,
    BL,
    L,
    Move,
  }
}
