/*
 * Converts packed 32-bit colour numbers into WPF colours.
 */
using System.Windows.Media;

namespace Renlenor.Controls.FB.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Цвет из числа 0xAARRGGBB
        /// </summary>
        public static Color ToColor(uint argb)
        {
            // Each byte cast keeps the low eight bits: 0x80FF0000 gives A 128, R 255, G 0, B 0.
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
