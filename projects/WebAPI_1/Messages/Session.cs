// Web API session and order-request messages (user_session_2 LogonResult/LoggedOff, trading_1 OrderRequestReject)
// and the order-status codes (shared_1.OrderStatus.Status; TradeCommunicator.WebAPI.OrderStatus as the server names them).
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI_1
{
    [global::System.Serializable, ProtoContract(Name = @"LogonResult")]
    public class LogonResult : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"result_code", DataFormat = DataFormat.TwosComplement)]
        public uint result_code { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"base_time", DataFormat = DataFormat.Default)]
        public string base_time { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"session_token", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string session_token { get; set; } = "";

        [ProtoMember(4, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string text_message { get; set; } = "";

        [ProtoMember(5, IsRequired = false, Name = @"redirect_url", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string redirect_url { get; set; } = "";

        [ProtoMember(6, IsRequired = true, Name = @"protocol_version_minor", DataFormat = DataFormat.TwosComplement)]
        public uint protocol_version_minor { get; set; }

        [ProtoMember(7, IsRequired = true, Name = @"protocol_version_major", DataFormat = DataFormat.TwosComplement)]
        public uint protocol_version_major { get; set; }

        [ProtoMember(8, IsRequired = false, Name = @"user_id", DataFormat = DataFormat.ZigZag)]
        [DefaultValue(default(int))]
        public int user_id { get; set; }

        [ProtoContract(Name = @"ResultCode")]
        public enum ResultCode
        {
            [ProtoEnum(Name = @"SUCCESS", Value = 0)] SUCCESS = 0,
            [ProtoEnum(Name = @"FAILURE", Value = 101)] FAILURE = 101,
            [ProtoEnum(Name = @"NO_ONETIME_PASSWORD", Value = 103)] NO_ONETIME_PASSWORD = 103,
            [ProtoEnum(Name = @"PASSWORD_EXPIRED", Value = 104)] PASSWORD_EXPIRED = 104,
            [ProtoEnum(Name = @"CONCURRENT_SESSION", Value = 105)] CONCURRENT_SESSION = 105,
            [ProtoEnum(Name = @"REDIRECTED", Value = 106)] REDIRECTED = 106
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"LoggedOff")]
    public class LoggedOff : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"logoff_reason", DataFormat = DataFormat.TwosComplement)]
        public uint logoff_reason { get; set; }

        [ProtoMember(2, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string text_message { get; set; } = "";

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, ProtoContract(Name = @"OrderRequestReject")]
    public class OrderRequestReject : IExtensible
    {
        [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
        public uint request_id { get; set; }

        [ProtoMember(2, IsRequired = true, Name = @"reject_code", DataFormat = DataFormat.TwosComplement)]
        public uint reject_code { get; set; }

        [ProtoMember(3, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string text_message { get; set; } = "";

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}

namespace shared_1
{
    public static class OrderStatus
    {
        [ProtoContract(Name = @"Status")]
        public enum Status
        {
            [ProtoEnum(Name = @"IN_TRANSIT", Value = 1)] IN_TRANSIT = 1,
            [ProtoEnum(Name = @"REJECTED", Value = 2)] REJECTED = 2,
            [ProtoEnum(Name = @"WORKING", Value = 3)] WORKING = 3,
            [ProtoEnum(Name = @"EXPIRED", Value = 4)] EXPIRED = 4,
            [ProtoEnum(Name = @"IN_CANCEL", Value = 5)] IN_CANCEL = 5,
            [ProtoEnum(Name = @"IN_MODIFY", Value = 6)] IN_MODIFY = 6,
            [ProtoEnum(Name = @"CANCELLED", Value = 7)] CANCELLED = 7,
            [ProtoEnum(Name = @"FILLED", Value = 8)] FILLED = 8,
            [ProtoEnum(Name = @"SUSPENDED", Value = 9)] SUSPENDED = 9,
            [ProtoEnum(Name = @"DISCONNECTED", Value = 10)] DISCONNECTED = 10,
            [ProtoEnum(Name = @"ACTIVEAT", Value = 11)] ACTIVEAT = 11
        }
    }
}

namespace TradeCommunicator.WebAPI
{
    /// <summary>Order status codes as the trade communicator names them; same numbers as shared_1.OrderStatus.Status,
    /// plus the two internal stop states the server skips.</summary>
    public enum OrderStatus : uint
    {
        STATUS_IN_TRANSIT = 1,
        STATUS_REJECTED = 2,
        STATUS_WORKING = 3,
        STATUS_EXPIRED = 4,
        STATUS_IN_CANCEL = 5,
        STATUS_IN_MODIFY = 6,
        STATUS_CANCELLED = 7,
        STATUS_FILLED = 8,
        STATUS_SUSPENDED = 9,
        STATUS_DISCONNECTED = 10,
        STATUS_ACTIVEAT = 11,
        STATUS_NEW_P_STOP = 100,
        STATUS_TRIGGER_P_STOP = 101
    }
}
