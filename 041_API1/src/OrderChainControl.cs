/*
 * Defines the protobuf-net message contracts for acting on existing orders: modify, cancel,
 * cancel-all with per-account filters, activate, suspend, edit user attributes, and submit
 * compound orders. Each class is a plain property bag whose ProtoMember tag numbers, not its
 * declaration order or property names, fix its wire layout. Compound orders form a tree:
 * NewCompoundOrder holds a CompoundOrder, whose entries each hold a plain Order, a nested
 * CompoundOrder, or a UseOrder pointing at an existing order. Every class keeps an extension
 * object so fields it does not declare survive a read-and-rewrite. Several time fields exist
 * twice, as an Obsolete long and as a Timestamp under a separate tag.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace WebAPI_1
{
    /// <summary>
    /// Message that modifies one existing order, named by order_id and account_id, with
    /// orig_cl_order_id and cl_order_id as the old and new client ids. Tags 1 to 4 are required;
    /// every other field is optional and is left off the wire while it still equals its declared
    /// default, so an unchanged field is not sent at all.
    /// </summary>
    [global::System.Serializable, ProtoBuf.ProtoContract(Name = @"ModifyOrder")]
    public class ModifyOrder : global::ProtoBuf.IExtensible
    {
        public ModifyOrder() { }
        private string _order_id;
        /// <summary>
        /// IsRequired makes protobuf-net write this member on every serialization, even when it
        /// holds its type's default, unlike the optional members below.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string order_id
        {
            get { return _order_id; }
            set { _order_id = value; }
        }

        private int _account_id;
        /// <summary>
        /// ZigZag stores signed numbers so small negatives stay short: 0 becomes 0, -1 becomes 1, 1
        /// becomes 2, and -3 becomes 5 before varint encoding. Both sides must agree on this format
        /// for tag 2, or the value reads back altered.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        private string _orig_cl_order_id;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string orig_cl_order_id
        {
            get { return _orig_cl_order_id; }
            set { _orig_cl_order_id = value; }
        }

        private string _cl_order_id;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cl_order_id
        {
            get { return _cl_order_id; }
            set { _cl_order_id = value; }
        }

        /// <summary>
        /// Obsolete long form of the request time at tag 5; the Timestamp form lives at tag 18. The
        /// two are separate fields with separate storage, so setting one leaves the other unchanged
        /// and both can travel in the same message.
        /// </summary>
        private long _when_utc_time;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long when_utc_time
        {
            get { return _when_utc_time; }
            set { _when_utc_time = value; }
        }
        /// <summary>
        /// Starts null, matching DefaultValue(null), so no Timestamp is written until a caller
        /// assigns one. Tag 18 is declared here beside tag 5, but wire order and identity follow
        /// the tag number alone.
        /// </summary>
        private global::google.protobuf.Timestamp _when_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"when_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public global::google.protobuf.Timestamp when_utc_timestamp
        {
            get { return _when_utc_timestamp; }
            set { _when_utc_timestamp = value; }
        }

        private uint _qty;
        /// <summary>
        /// TwosComplement on a uint is a plain varint, with no ZigZag step. With a default of 0, a
        /// quantity of 0 is never written, so on the receiving side an explicit 0 and an omitted
        /// field read back the same.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint qty
        {
            get { return _qty; }
            set { _qty = value; }
        }

        private uint _visible_qty;
        /// <summary>
        /// Same encoding and default rule as qty: a value of 0 is indistinguishable from not
        /// sending the field.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint visible_qty
        {
            get { return _visible_qty; }
            set { _visible_qty = value; }
        }

        private uint _min_visible_qty;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint min_visible_qty
        {
            get { return _min_visible_qty; }
            set { _min_visible_qty = value; }
        }

        /// <summary>
        /// Signed price encoded with ZigZag; for example -2 goes out as 3 and 2 goes out as 4. A
        /// price of 0 equals the default and is omitted, so it reads back as 0 whether or not the
        /// sender set it.
        /// </summary>
        private long _limit_price;
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long limit_price
        {
            get { return _limit_price; }
            set { _limit_price = value; }
        }

        private long _stop_price;
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long stop_price
        {
            get { return _stop_price; }
            set { _stop_price = value; }
        }

        /// <summary>
        /// Obsolete long activation time at tag 11, stored apart from the Timestamp at tag 19;
        /// neither property reads or updates the other.
        /// </summary>
        private long _activation_utc_time;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"activation_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long activation_utc_time
        {
            get { return _activation_utc_time; }
            set { _activation_utc_time = value; }
        }
        /// <summary>
        /// Null until assigned, so no activation Timestamp goes on the wire unless a caller sets
        /// one.
        /// </summary>
        private global::google.protobuf.Timestamp _activation_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name = @"activation_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public global::google.protobuf.Timestamp activation_utc_timestamp
        {
            get { return _activation_utc_timestamp; }
            set { _activation_utc_timestamp = value; }
        }

        /// <summary>
        /// Separate flag rather than a special time value, so clearing the activation time is
        /// expressed on its own; because the default is false, only a true value is written.
        /// </summary>
        private bool _remove_activation_time;
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"remove_activation_time", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool remove_activation_time
        {
            get { return _remove_activation_time; }
            set { _remove_activation_time = value; }
        }

        /// <summary>
        /// Obsolete long suspension time at tag 13, stored apart from the Timestamp at tag 20;
        /// neither is derived from the other.
        /// </summary>
        private long _suspension_utc_time;
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"suspension_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long suspension_utc_time
        {
            get { return _suspension_utc_time; }
            set { _suspension_utc_time = value; }
        }
        private global::google.protobuf.Timestamp _suspension_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name = @"suspension_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public global::google.protobuf.Timestamp suspension_utc_timestamp
        {
            get { return _suspension_utc_timestamp; }
            set { _suspension_utc_timestamp = value; }
        }

        /// <summary>
        /// Like remove_activation_time, only true is written; false and an absent field deserialize
        /// identically.
        /// </summary>
        private bool _remove_suspension_utc_time;
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"remove_suspension_utc_time", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool remove_suspension_utc_time
        {
            get { return _remove_suspension_utc_time; }
            set { _remove_suspension_utc_time = value; }
        }

        private uint _duration;
        /// <summary>
        /// Plain varint uint; a duration of 0 equals the default and is omitted.
        /// </summary>
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// Unlike the time fields, this long has no Obsolete mark and no Timestamp counterpart; it
        /// is ZigZag-encoded and left off the wire when 0.
        /// </summary>
        private long _good_thru_date;
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = @"good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        public long good_thru_date
        {
            get { return _good_thru_date; }
            set { _good_thru_date = value; }
        }

        private long _good_thru_utc_time;
        /// <summary>
        /// Obsolete long at tag 17; its Timestamp counterpart is tag 21, stored separately.
        /// </summary>
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = @"good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long good_thru_utc_time
        {
            get { return _good_thru_utc_time; }
            set { _good_thru_utc_time = value; }
        }
        /// <summary>
        /// Null until assigned, so no Timestamp is sent unless a caller sets it.
        /// </summary>
        private global::google.protobuf.Timestamp _good_thru_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name = @"good_thru_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public global::google.protobuf.Timestamp good_thru_utc_timestamp
        {
            get { return _good_thru_utc_timestamp; }
            set { _good_thru_utc_timestamp = value; }
        }
        /// <summary>
        /// Backing store for IExtensible; protobuf-net keeps any field with an unknown tag here so
        /// a message read and written again does not lose it. GetExtensionObject creates the store
        /// only when asked with createIfMissing true, so messages without unknown fields carry
        /// none.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Message that cancels one existing order, identified the same way as ModifyOrder by order id,
    /// account id and the old and new client order ids, all required.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CancelOrder")]
    public class CancelOrder : global::ProtoBuf.IExtensible
    {
        public CancelOrder() { }

        private string _order_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string order_id
        {
            get { return _order_id; }
            set { _order_id = value; }
        }

        private int _account_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        private string _orig_cl_order_id;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string orig_cl_order_id
        {
            get { return _orig_cl_order_id; }
            set { _orig_cl_order_id = value; }
        }

        private string _cl_order_id;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cl_order_id
        {
            get { return _cl_order_id; }
            set { _cl_order_id = value; }
        }

        /// <summary>
        /// Obsolete long request time at tag 5; the Timestamp version is tag 6 in this message,
        /// kept in its own field.
        /// </summary>
        private long _when_utc_time;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long when_utc_time
        {
            get { return _when_utc_time; }
            set { _when_utc_time = value; }
        }
        /// <summary>
        /// Tag numbers are scoped to each message, so tag 6 here is unrelated to tag 6 in
        /// ModifyOrder, which is qty there.
        /// </summary>
        private google.protobuf.Timestamp _when_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"when_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public google.protobuf.Timestamp when_utc_timestamp
        {
            get { return _when_utc_timestamp; }
            set { _when_utc_timestamp = value; }
        }
        /// <summary>
        /// Keeps unknown fields for round-tripping, as in ModifyOrder.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Per-account selector used inside CancelAllOrders; only account_id is required and each other
    /// member narrows the selection only when it differs from its default.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"AccountOrderFilter")]
    public class AccountOrderFilter : global::ProtoBuf.IExtensible
    {
        public AccountOrderFilter() { }

        private int _account_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        /// <summary>
        /// Initialized to true and marked DefaultValue(true), so the two agree: true is never
        /// written, and a receiver that finds the field absent yields true. If the initializer and
        /// the attribute ever differed, an omitted value would deserialize to something the sender
        /// never set.
        /// </summary>
        private bool _mine = true;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"mine", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(true)]
        public bool mine
        {
            get { return _mine; }
            set { _mine = value; }
        }

        private bool _suspended;
        /// <summary>
        /// False is the default and is not written; only a true value reaches the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"suspended", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool suspended
        {
            get { return _suspended; }
            set { _suspended = value; }
        }

        private uint _side;
        /// <summary>
        /// Raw uint with no enum check; 0 is the default and is omitted, so a receiver cannot tell
        /// 0 from an unset side.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"side", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint side
        {
            get { return _side; }
            set { _side = value; }
        }

        private uint _contract_id;
        /// <summary>
        /// Raw uint contract number; 0 is omitted like side.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(uint))]
        public uint contract_id
        {
            get { return _contract_id; }
            set { _contract_id = value; }
        }

        private bool _current_day_only;
        /// <summary>
        /// Only true is written; false and absent read back the same.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"current_day_only", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool current_day_only
        {
            get { return _current_day_only; }
            set { _current_day_only = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Message that cancels many orders at once; unlike CancelOrder it has no required fields, so
    /// an instance left as constructed serializes with only what differs from the defaults.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CancelAllOrders")]
    public class CancelAllOrders : global::ProtoBuf.IExtensible
    {
        public CancelAllOrders() { }

        /// <summary>
        /// Obsolete long time at tag 1; its Timestamp form is tag 4.
        /// </summary>
        private long _when_utc_time;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long when_utc_time
        {
            get { return _when_utc_time; }
            set { _when_utc_time = value; }
        }
        /// <summary>
        /// Declared before tag 2 but identified only by its tag number; null means no Timestamp is
        /// written.
        /// </summary>
        private google.protobuf.Timestamp _when_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"when_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public google.protobuf.Timestamp when_utc_timestamp
        {
            get { return _when_utc_timestamp; }
            set { _when_utc_timestamp = value; }
        }

        /// <summary>
        /// Initializer and DefaultValue hold the same value, so the id is written only after a
        /// caller changes it, and an omitted field reads back as that same initial value.
        /// </summary>
        private string _cl_order_id = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string cl_order_id
        {
            get { return _cl_order_id; }
            set { _cl_order_id = value; }
        }

        /// <summary>
        /// Repeated field backed by a readonly list with a getter only: callers and the
        /// deserializer add to this one list instead of replacing it. An empty list writes nothing,
        /// and each AccountOrderFilter is written as its own tag 3 entry.
        /// </summary>
        private readonly global::System.Collections.Generic.List<WebAPI_1.AccountOrderFilter> _account_order_filter = new global::System.Collections.Generic.List<WebAPI_1.AccountOrderFilter>();
        [global::ProtoBuf.ProtoMember(3, Name = @"account_order_filter", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<WebAPI_1.AccountOrderFilter> account_order_filter
        {
            get { return _account_order_filter; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Message that activates an existing order; same four required identifiers as CancelOrder and
    /// SuspendOrder.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ActivateOrder")]
    public class ActivateOrder : global::ProtoBuf.IExtensible
    {
        public ActivateOrder() { }

        private string _order_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string order_id
        {
            get { return _order_id; }
            set { _order_id = value; }
        }

        private int _account_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        private string _orig_cl_order_id;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string orig_cl_order_id
        {
            get { return _orig_cl_order_id; }
            set { _orig_cl_order_id = value; }
        }

        private string _cl_order_id;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cl_order_id
        {
            get { return _cl_order_id; }
            set { _cl_order_id = value; }
        }

        /// <summary>
        /// Obsolete long request time at tag 5; the Timestamp form is tag 6, stored separately.
        /// </summary>
        private long _when_utc_time;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long when_utc_time
        {
            get { return _when_utc_time; }
            set { _when_utc_time = value; }
        }
        private google.protobuf.Timestamp _when_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"when_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public google.protobuf.Timestamp when_utc_timestamp
        {
            get { return _when_utc_timestamp; }
            set { _when_utc_timestamp = value; }
        }
        /// <summary>
        /// Keeps unknown fields for round-tripping.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Message that edits the user attributes of an order chain, named by chain_order_id and
    /// account_id, both required.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ModifyUserAttributes")]
    public class ModifyUserAttributes : global::ProtoBuf.IExtensible
    {
        public ModifyUserAttributes() { }

        private string _chain_order_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"chain_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string chain_order_id
        {
            get { return _chain_order_id; }
            set { _chain_order_id = value; }
        }

        /// <summary>
        /// Tag 3 is declared ahead of tag 2; wire identity follows the number. The readonly list is
        /// filled in place by add calls and writes one entry per element; empty writes nothing.
        /// </summary>
        private readonly global::System.Collections.Generic.List<WebAPI_1.UserAttribute> _user_attribute = new global::System.Collections.Generic.List<WebAPI_1.UserAttribute>();
        [global::ProtoBuf.ProtoMember(3, Name = @"user_attribute", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<WebAPI_1.UserAttribute> user_attribute
        {
            get { return _user_attribute; }
        }

        private int _account_id;
        /// <summary>
        /// Required like chain_order_id, so it is written even when 0; ZigZag keeps negatives
        /// short.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        /// <summary>
        /// Only true is written; false and absent are the same to a reader.
        /// </summary>
        private bool _is_checked;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"is_checked", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool is_checked
        {
            get { return _is_checked; }
            set { _is_checked = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Message that submits a compound order; it wraps one CompoundOrder at tag 1 with a handling
    /// flag.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"NewCompoundOrder")]
    public class NewCompoundOrder : global::ProtoBuf.IExtensible
    {
        public NewCompoundOrder() { }

        /// <summary>
        /// Required, and starts null; the caller must assign the CompoundOrder before sending.
        /// </summary>
        private CompoundOrder _compound_order;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"compound_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public CompoundOrder compound_order
        {
            get { return _compound_order; }
            set { _compound_order = value; }
        }

        /// <summary>
        /// Initialized to true and marked DefaultValue(true), so only false is written and an
        /// absent field reads back as true.
        /// </summary>
        private bool _partial_fills_handling = true;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"partial_fills_handling", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(true)]
        public bool partial_fills_handling
        {
            get { return _partial_fills_handling; }
            set { _partial_fills_handling = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Node of a compound order tree: a numeric type, a required client compound id, and a list of
    /// entries, each of which can itself hold another CompoundOrder, so trees of any depth can be
    /// built.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CompoundOrder")]
    public class CompoundOrder : global::ProtoBuf.IExtensible
    {
        public CompoundOrder() { }

        private uint _type;
        /// <summary>
        /// Stored as a raw uint, not as the nested Type enum, so any number is accepted; Type.OPO
        /// and Type.OCO correspond to 1 and 2 and must be cast when assigned, for example
        /// (uint)CompoundOrder.Type.OCO gives 2.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _cl_compound_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"cl_compound_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cl_compound_id
        {
            get { return _cl_compound_id; }
            set { _cl_compound_id = value; }
        }

        /// <summary>
        /// Readonly repeated list of child entries; callers add to it, and an empty list writes
        /// nothing.
        /// </summary>
        private readonly global::System.Collections.Generic.List<CompoundOrderEntry> _compound_order_entry = new global::System.Collections.Generic.List<CompoundOrderEntry>();
        [global::ProtoBuf.ProtoMember(3, Name = @"compound_order_entry", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<CompoundOrderEntry> compound_order_entry
        {
            get { return _compound_order_entry; }
        }

        private int _profit_tick_offset;
        /// <summary>
        /// Signed tick count encoded with ZigZag, so -2 is sent as 3; 0 equals the default and is
        /// omitted.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"profit_tick_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int profit_tick_offset
        {
            get { return _profit_tick_offset; }
            set { _profit_tick_offset = value; }
        }

        private int _loss_tick_offset;
        /// <summary>
        /// Same encoding and omission rule as profit_tick_offset.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"loss_tick_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int loss_tick_offset
        {
            get { return _loss_tick_offset; }
            set { _loss_tick_offset = value; }
        }

        private int _stop_limit_tick_offset;
        /// <summary>
        /// Same encoding and omission rule; 0 reads back whether sent or not.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"stop_limit_tick_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int stop_limit_tick_offset
        {
            get { return _stop_limit_tick_offset; }
            set { _stop_limit_tick_offset = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// Named values for the type field above; the field itself does not use this enum, so these
        /// are only the numbers to cast into it.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"Type")]
        public enum Type
        {

            [global::ProtoBuf.ProtoEnum(Name = @"OPO", Value = 1)]
            OPO = 1,

            [global::ProtoBuf.ProtoEnum(Name = @"OCO", Value = 2)]
            OCO = 2,
        }
    }

    /// <summary>
    /// Reference to an already existing order, by order_id and account_id, for use as an entry in a
    /// compound order instead of a new Order.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"UseOrder")]
    public class UseOrder : global::ProtoBuf.IExtensible
    {
        public UseOrder() { }

        private string _order_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string order_id
        {
            get { return _order_id; }
            set { _order_id = value; }
        }

        private int _account_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// One child of a CompoundOrder with three optional slots: a new Order, a nested CompoundOrder,
    /// or a UseOrder. Each starts null and a null slot is not written; the class itself places no
    /// limit on how many slots are set.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"CompoundOrderEntry")]
    public class CompoundOrderEntry : global::ProtoBuf.IExtensible
    {
        public CompoundOrderEntry() { }

        private WebAPI_1.Order _order = null;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public WebAPI_1.Order order
        {
            get { return _order; }
            set { _order = value; }
        }

        /// <summary>
        /// Points back to CompoundOrder, which is what lets compound orders nest inside one
        /// another.
        /// </summary>
        private CompoundOrder _compound_order = null;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"compound_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public CompoundOrder compound_order
        {
            get { return _compound_order; }
            set { _compound_order = value; }
        }

        private UseOrder _use_order = null;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"use_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public UseOrder use_order
        {
            get { return _use_order; }
            set { _use_order = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Message that suspends an existing order, with the same four required identifiers as
    /// CancelOrder and optional times for when to act and when to reactivate.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"SuspendOrder")]
    public class SuspendOrder : global::ProtoBuf.IExtensible
    {
        public SuspendOrder() { }

        private string _order_id;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string order_id
        {
            get { return _order_id; }
            set { _order_id = value; }
        }

        private int _account_id;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        private string _orig_cl_order_id;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string orig_cl_order_id
        {
            get { return _orig_cl_order_id; }
            set { _orig_cl_order_id = value; }
        }

        private string _cl_order_id;
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string cl_order_id
        {
            get { return _cl_order_id; }
            set { _cl_order_id = value; }
        }

        /// <summary>
        /// Obsolete long time at tag 5; tag 6 here is the obsolete activation time, and the two
        /// Timestamp forms take tags 7 and 8.
        /// </summary>
        private long _when_utc_time;
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long when_utc_time
        {
            get { return _when_utc_time; }
            set { _when_utc_time = value; }
        }
        /// <summary>
        /// Tag 7 holds the Timestamp form of the request time; null means it is not written.
        /// </summary>
        private google.protobuf.Timestamp _when_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"when_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public google.protobuf.Timestamp when_utc_timestamp
        {
            get { return _when_utc_timestamp; }
            set { _when_utc_timestamp = value; }
        }

        /// <summary>
        /// Obsolete long activation time at tag 6, kept apart from the Timestamp at tag 8.
        /// </summary>
        private long _activation_utc_time;
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"activation_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        [global::System.ComponentModel.DefaultValue(default(long))]
        [global::System.Obsolete]
        public long activation_utc_time
        {
            get { return _activation_utc_time; }
            set { _activation_utc_time = value; }
        }
        /// <summary>
        /// Null until assigned; tag 8 is written only when a Timestamp is set.
        /// </summary>
        private google.protobuf.Timestamp _activation_utc_timestamp = null;
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name = @"activation_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public google.protobuf.Timestamp activation_utc_timestamp
        {
            get { return _activation_utc_timestamp; }
            set { _activation_utc_timestamp = value; }
        }
        /// <summary>
        /// Keeps unknown fields so they are written back unchanged after a read.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
