/*
 * Collects node changes from every worksheet of a workbook. Each sheet's data passes through
 * GetValuableData and FillBranch, and the results are appended to one list in sheet order.
 */
using System.Collections.Generic;
using MinoVel.Infrastructure.Common;
using Microsoft.Office.Interop.Excel;

namespace MIVOTOR.Model.Utils
{
   public static partial class ExcelTools
   {
      /// <summary>
      /// Ветви источников со всех листов книги.
      /// </summary>
      static IEnumerable<NodeChange> DoLoadSources(Workbook wb)
      {
         var changes = new List<NodeChange>();
         foreach (Worksheet sheet in wb.Worksheets)
            changes.AddRange(FillBranch(GetValuableData(sheet)));
         return changes;
      }
   }
}
