/*
 * Data contract for a named set of CAS items grouped into monthly, weekly, daily and intraday
 * arrays, each member marked for the data-contract serializer.
 */
using System.Runtime.Serialization;

namespace BeldeRia.TPO.CAS.Model
{
  [DataContract]
  public class CASjson
  {
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public CASItemjson[] MonthlyCAS { get; set; }

    [DataMember]
    public CASItemjson[] WeeklyCAS { get; set; }

    [DataMember]
    public CASItemjson[] DailyCAS { get; set; }

    [DataMember]
    public CASItemjson[] IntradayCAS { get; set; }
  }
}
