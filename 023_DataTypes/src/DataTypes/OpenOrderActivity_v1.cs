/*
 * Lists order ids, each with a __meta_deleted flag, inside a Data array.
 */
namespace RestApi20.DataTypes
{
    public class OpenOrderActivityRec_v1
    {
        public string OrderId { get; set; }
        public bool __meta_deleted { get; set; }
    }
    public class OpenOrderActivity_v1
    {
        public OpenOrderActivityRec_v1[] Data { get; set; }
    }

}
