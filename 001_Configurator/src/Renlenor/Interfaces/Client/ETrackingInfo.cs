/*
 * Change-tracking states, serializable as a data contract; Unchanged is zero and is therefore the
 * default.
 */
using System.Runtime.Serialization;

namespace Renlenor.Interfaces.Client
{
  [DataContract]
  public enum ETrackingInfo
  {
    [EnumMember]
    Unchanged = 0,
    [EnumMember]
    Created,
    [EnumMember]
    Updated,
    [EnumMember]
    Deleted,
  }
}
