/*
 * Parses a route string into a Route, which holds an ordered array of retranslator hops. Hops are
 * separated by '>' and written as "address:kind", where the kind is a one-letter code mapped to
 * RetranslatorKind. CreateRoute returns null for a string it rejects. The Route constructor turns
 * a null sequence into an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVINO.Model
{
   public class Retranslator
   {
      public ushort address;
      public RetranslatorKind retranslationKind;
      /// <summary>
      /// CreateRoute always sets this to false.
      /// </summary>
      public bool isPassed;
   }

   public class Route
   {
      public Retranslator[] Retranslators { get; private set; }

      public Route(IEnumerable<Retranslator> retrs)
      {
         Retranslators = retrs == null ? new Retranslator[0] : retrs.ToArray();
      }

      public static Route CreateRoute(string value)
      {
         // Empty segments are dropped, so "5:F>>7" yields two hops.
         var retrs = value.Split(new[] { '>' }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
         {
            var rtrSrc = s.Split(':');
            ushort add;
            if (rtrSrc != null && rtrSrc.Length > 0)
            {
               // A non-numeric or out-of-range address, such as "abc:F" or "70000:F", makes the
               // hop null, which rejects the whole route below.
               if (!ushort.TryParse(rtrSrc[0], out add)) return null;
            }
            else add=0;
            RetranslatorKind kind;
            if (rtrSrc.Length > 1)
            {
               // Codes are case-sensitive. Any unlisted code, such as "f", gives Missing.
               switch (rtrSrc[1])
               {
                  case "F":
                     kind = RetranslatorKind.FarRadio;
                     break;
                  case "0":
                     kind = RetranslatorKind.COM0;
                     break;
                  case "1":
                     kind = RetranslatorKind.COM1;
                     break;
                  case "N":
                     kind = RetranslatorKind.NearRadio;
                     break;
                  case "S":
                     kind = RetranslatorKind.Sms;
                     break;
                  case "L":
                     kind = RetranslatorKind.Line;
                     break;
                  case "I":
                     kind = RetranslatorKind.IntBus;
                     break;
                  case "G":
                     kind = RetranslatorKind.Gprs;
                     break;
                  case "X":
                     kind = RetranslatorKind.COMExt;
                     break;
                  case "E":
                     kind = RetranslatorKind.Etnernet;
                     break;
                  default:
                     kind = RetranslatorKind.Missing;
                     break;
               }  
            }else kind = RetranslatorKind.Missing;
            
            return new Retranslator(){
               address = add,
               retranslationKind = kind,
               isPassed = false
            };
         });
         // ToArray runs the lazy parse once, so both checks below see the same hops.
         var all = retrs.ToArray();
         // Only the last hop may have Missing. For example, "12:F>7:N>30" is accepted with a final
         // Missing hop, while "12>7:N" returns null. An empty string gives zero hops, Take(-1)
         // yields nothing, and an empty Route is returned.
         if (all.Contains(null) || all.Take(all.Length - 1).Any(r => r.retranslationKind == RetranslatorKind.Missing)) return null;
         return new Route(all);
      }
   }
}
