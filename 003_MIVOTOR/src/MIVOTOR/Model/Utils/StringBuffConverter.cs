/*
 * Converts between hex byte text and byte arrays.
 */
using System.Linq;

namespace MIVOTOR.Model.Utils
{
   public static class StringBuffConverter
   {      
      public static byte[] ToByteArray(this string x)
      {
         // Tokens split on commas, spaces or semicolons parse as bare hex, so "0A,ff 1" gives 10,
         // 255, 1.
         return x.Split(new[] { ',', ' ', ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(s=> System.Byte.Parse(s.Trim(),System.Globalization.NumberStyles.AllowHexSpecifier)).ToArray();
      }

      public static string ToHexStr(this byte[] x, string prefix="")
      {
         // Null gives "NULL"; otherwise each byte becomes two uppercase hex digits after the
         // prefix.
         return x==null?"NULL":string.Join(" ", x.Select(s => prefix+s.ToString("X2")));
      }
   }
}
