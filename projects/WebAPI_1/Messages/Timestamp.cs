// google.protobuf.Timestamp (well-known type) the Web API messages carry their *_utc_timestamp fields in.
namespace google.protobuf
{
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"Timestamp")]
    public class Timestamp : global::ProtoBuf.IExtensible
    {
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"seconds", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long seconds { get; set; }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"nanos", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int nanos { get; set; }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
