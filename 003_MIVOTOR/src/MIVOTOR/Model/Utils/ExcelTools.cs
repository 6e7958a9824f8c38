/*
 * Turns a base64-encoded Excel workbook into a list of NodeChange records describing nodes to add.
 * DoExtractExcelSourcesStruct writes the bytes to a temporary .xlsx file and calls LoadExcel.
 * LoadExcel opens that file through Excel COM automation, collects the results of DoLoadSources,
 * then closes Excel and releases its COM objects. FillBranch builds a tree of nodes, properties
 * and attributes from a text table, which GetValuableData reads from a worksheet's used range. The
 * callback runs only when loading succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using Microsoft.Office.Interop.Excel;

namespace MIVOTOR.Model.Utils
{
   public static partial class ExcelTools
   {
        /// <summary>
        /// Any exception from ReleaseComObject is swallowed. A garbage collection is forced after
        /// each release.
        /// </summary>
        private static void releaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch
            {
                obj = null;
            }
            finally
            {
                GC.Collect();
            }
        }

      static IEnumerable<NodeChange> LoadExcel(string filename)
        {
            object Nothing = System.Reflection.Missing.Value;
            // Creates the Excel application from a fixed COM CLSID and casts it to the interop
            // Application type.
            var excel = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            Workbook wb = null;
            try
            {
                wb = excel.Workbooks.Open(filename, Nothing, Nothing, Nothing, Nothing, Nothing,
                                Nothing, Nothing, Nothing, Nothing, Nothing, Nothing, Nothing, Nothing, Nothing);
                excel.ScreenUpdating = false;
                // ToList runs DoLoadSources to completion while the workbook is still open, before
                // the finally block closes it.
                return DoLoadSources(wb).ToList();
            }
            finally
            {
                // The null check covers a failed Open. Quit and the releases still run in that
                // case.
                if (wb != null) wb.Close(true, Nothing, Nothing);
                excel.Quit();
                releaseObject(wb);
                releaseObject(excel);
            }
        }

      /// <summary>
      /// Each row uses column 0 for the row kind and column 1 for comma-separated tags. The first
      /// non-empty cell from column 2 onward holds the name. The number of empty cells before that
      /// cell is the nesting level, and the next cell holds the value.
      /// </summary>
      private static List<NodeChange> FillBranch(string[,] values)
      {
         var branch = new List<NodeChange>(){};
         var stack = new List<Node>(){};
         Node curNode = null;
         NodeProperty curProp = null;
         for (var rw = 0; rw < values.GetLength(0); rw++)
         {
            var levelInfo = values[rw, 0];
            if(string.IsNullOrWhiteSpace(levelInfo)) continue;
            var entityId = Guid.NewGuid();
            // Tags are trimmed and deduplicated. Each tag gets the row's new id as its SourceId.
            var tags = values[rw, 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);            
            var currentTags = tags.Select(t=>t.Trim()).Distinct().Select(t=>new Tag{Id = Guid.NewGuid(), Name = t, SourceId = entityId}).ToList();
            int level = 0;
            for(var clmn=2;clmn<values.GetLength(1);clmn++) {
               if(string.IsNullOrEmpty(values[rw, clmn])) {
                  level++;
               }else{
                  switch (levelInfo)
                  {
                     case "Объект":
                        // Truncating the stack to the level makes the node at level−1 the parent.
                        // Take rows "A" at column 2 (level 0), "B" at column 3 (level 1) and "C"
                        // at column 3. A has no parent, and both B and C get A as parent.
                        stack = stack.Take(level).ToList();
                        var parent = level == 0 || !stack.Any() ? (Guid?) null : stack.Last().Id;
                        curNode = new Node(){                           
                           Id = entityId,
                           DisplayName = values[rw, clmn],
                           Tags = currentTags,
                           ParentId = parent                           
                        };
                        stack.Add(curNode);
                        branch.Add(new NodeChange()
                        {
                           Node = curNode,
                           NodeChangeType = "NodeAdded",
                           NodeId = curNode.Id
                        });
                        curNode = null;
                        break;
                     
                     case "Свойство":
                        // Properties at level 0, or deeper than the current object stack, are
                        // skipped. The property at level L attaches to stack[L−1], so a property
                        // in column 4 belongs to the level-1 object.
                        if (stack.Count < level||level==0) continue;
                        var n = stack[level-1];
                        curProp = new NodeProperty()
                        {                           
                           Id = entityId,
                           DisplayName = values[rw, clmn],
                           Tags = currentTags,
                           Value = new PropertyValue(values[rw, clmn + 1], new DateTime(1970,1,1), Quality.Good, entityId),
                           SourceId = n.Id
                        };
                        n.Properties = n.Properties.Concat(new List<NodeProperty>(){curProp});
                        break;
                     case "Атрибут":
                        // Attribute rows ignore their level and apply to the most recently created
                        // property, even one under an earlier object. Before any property exists
                        // they are dropped.
                        if (curProp == null) break;
                        curProp.TrySetAttrValue(values[rw, clmn], values[rw, clmn + 1]);
                        break;
                  }                  
                  // Only the first non-empty name cell of a row is processed.
                  level = 0;
                  break;
               }
            }
         }
         return branch;
      }

      /// <summary>
      /// Reads each cell's displayed Text into a zero-based table, since Excel's row and column
      /// indices start at 1.
      /// </summary>
      private static string[,] GetValuableData(Worksheet xlWorkSheet)
      {         
         var xlRange = xlWorkSheet.UsedRange;
         var rowCount = xlRange.Rows.Count;
         var columnCount = xlRange.Columns.Count;
         var table = new string[rowCount, columnCount];
         for (var rw = 1; rw <= rowCount; rw++)
            for (var col = 1; col <= columnCount; col++)
            {
               table[rw-1,col-1] = ((dynamic)xlRange.Cells[rw, col]).Text;
            }
         return table;
      }

      public static void DoExtractExcelSourcesStruct(string excelVal, Action<IEnumerable<NodeChange>> DoSettsChanged)
      {
         // The temporary file is placed in the machine-level TEMP directory under a new GUID name.
         var tmp = Environment.GetEnvironmentVariable("TEMP",EnvironmentVariableTarget.Machine);
         var fi = new FileInfo(tmp + "" + @"\" + Guid.NewGuid() + ".xlsx");
         FileStream fstream=null;
         IEnumerable<NodeChange> changes = null;
         try
         {
            if (fi.Exists) fi.Delete();
            fstream = fi.Create();
            var bytes = Convert.FromBase64String(excelVal);
            fstream.Write(bytes, 0, bytes.Length);
            // The stream is closed before Excel opens the file and then nulled, so the finally
            // block does not close it a second time.
            fstream.Close();
            fstream = null;
            changes = LoadExcel(fi.FullName);
            fi.Delete();
         }
         catch
         {
            if (fi.Exists)
            {
               try
               {
                  fi.Delete();
               }
               catch {}
            }
         }
         finally
         {
            if (fstream!=null) fstream.Close();
         }
         if(changes!=null)
            if (DoSettsChanged != null) DoSettsChanged(changes);
      }
   }
}
