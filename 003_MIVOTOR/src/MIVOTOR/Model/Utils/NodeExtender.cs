/*
 * Extension helpers for reading and adding Node properties that are found by tag. Lookups take the
 * first matching property. AssurePropExist either finds a property carrying all given tags or
 * appends a new one, and in both cases adds only those attributes whose names the property lacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Entities;

namespace MIVOTOR.Model.Utils
{
   public static class NodeExtender
   {
      /// <summary>
      /// Returns defValue for a null node, null Properties, no tagged property or no value;
      /// otherwise Parser decides the result.
      /// </summary>
      public static T GetPropVal<T>(this Node c, string TagName, Func<string, T> Parser, T defValue)
      {
         if(c==null||c.Properties==null) return defValue;
         var p = c.Properties.FirstOrDefault(p1 => p1.HasTag(TagName));
         if(p!= null && p.HasValue()) return Parser(p.GetValue());
         return defValue;
      }

      /// <summary>
      /// Expects non-null Properties; Convert.ChangeType throws if the stored value cannot become
      /// T.
      /// </summary>
      public static T? GetPropertyValueNull<T>(this Node node, string name)
         where T : struct, IConvertible
      {
         if (node == null) return null;
         var prop = node.Properties.FirstOrDefault(p => p.HasTag(name));
         if (prop != null && prop.Value != null)
            return (T)Convert.ChangeType(prop.Value.Value, typeof(T));
         return null;
      }

      /// <summary>
      /// Returns false when a property carrying every tag already exists, true when a new one is
      /// created.
      /// </summary>
      public static bool AssurePropExist(this Node Node, string[] tags, string name, string datatype, string defValue, out NodeProperty prop,
         IReadOnlyCollection<Tuple<string, object>> attrs = null)
      {
         prop = Node.Properties.FirstOrDefault(p => p.HasAllTags(tags));
         if (prop != null)
         {
            AssureAttributes(prop, attrs);
            return false;
         }

         prop = new NodeProperty(){
            Id = Guid.NewGuid(),
            DisplayName = name,            
            SourceId = Node.Id,            
            DataType = datatype,
            Tags = tags.Select(t => (Tag)t),
            Value = new PropertyValue(defValue),
         };
         AssureAttributes(prop, attrs);
         // Replaces the Properties collection with a new list that ends in the added property.
         Node.Properties = Node.Properties.Concat(new[] { prop }).ToList();
         return true;
      }

      /// <summary>
      /// Attributes are matched by name only, so existing values are never overwritten, and for
      /// duplicate names in attrs only the first is applied.
      /// </summary>
      private static void AssureAttributes(NodeProperty prop, IReadOnlyCollection<Tuple<string, object>> attrs)
      {
         if (attrs == null) return;
         var diff = attrs.Except(prop.Attributes.Select(a => new Tuple<string, object>(a.Name, a.Value)), new AttrComparer()).ToArray();
         foreach(var a in diff) prop.TrySetAttrValue(a.Item1, a.Item2);
      }

      private class AttrComparer:IEqualityComparer<Tuple<string,object>>
      {
         public bool Equals(Tuple<string, object> x, Tuple<string, object> y)
         {
            return x.Item1 == y.Item1;
         }

         public int GetHashCode(Tuple<string, object> obj)
         {
            return obj.Item1.GetHashCode();
         }
      }
   }
}
