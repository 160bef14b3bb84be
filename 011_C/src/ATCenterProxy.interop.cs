/*
 * Declares the managed COM interfaces that .NET code uses to reach strategy objects held by an
 * external COM server. ITC_ATMStrategiesStorage and ITC_ATMStrategiesList hand out
 * ITC_ATMStrategyItem references. ITC_ATMActiveStrategy describes a running strategy, and
 * ITC_ATMStrategyContext carries prices, an action and a symbol. The ATMStrategyType object on an
 * item or active strategy is cast to one of the shape interfaces, such as ITC_ATMStrategyBrackets
 * or ITC_ATMStrategyTrailingStop, which expose levels, legs, quantities and stop-order parameters.
 * No member has a body: each call goes through the runtime-callable wrapper to the COM object, and
 * a failing HRESULT is raised as a managed exception. Warning 1591 about missing XML comments is
 * turned off for these public declarations and restored after the namespace.
 */
#pragma warning disable 1591

namespace ATCenterProxy.interop {
    using System.Runtime.InteropServices;
    using System;
    
    
    /// <summary>
    /// The flag value 4160 is TypeLibTypeFlags.FDual (64) plus FDispatchable (4096). With no
    /// InterfaceTypeAttribute, the runtime treats the interface as dual. Early-bound calls use
    /// vtable slots in declaration order, with each property accessor taking its own slot, and
    /// DispId values serve IDispatch callers. Reordering, inserting or removing members here
    /// therefore shifts every later slot unless the COM side changes the same way. The GUID is the
    /// interface ID queried when a COM object is cast to this type.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("CDA0D5A8-AAE9-47B6-A0A3-ADEE9DE9DD44")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMActiveStrategy {
        
        /// <summary>
        /// ID is a 64-bit integer here, while ITC_ATMStrategyItem.ID is a BSTR string. A value from
        /// this property cannot be handed to get_ItemByID or SetAutoApply on the list without
        /// conversion.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        long ID {
            // InternalCall with no body means the runtime provides the call and forwards it to the
            // COM getter. The property and its getter both carry DispId 1, so late-bound and
            // early-bound callers reach the same member.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ETM_ATMStrategyType Type {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// ParentOrderID is a 32-bit int, unlike the 64-bit ID above, and has no setter on this
        /// interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int ParentOrderID {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// The getter returns an IDispatch pointer as a plain object. Casting it to one of the
        /// shape interfaces in this file makes the wrapper query for that interface's GUID, and the
        /// cast throws InvalidCastException if the object does not support it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        object ATMStrategyType {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// DispId jumps from 4 to 10. The gap only matters for late-bound lookup; the early-bound
        /// slot still comes right after the ATMStrategyType getter because it is declared next.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void ApplyChanges();
    }
    
    /// <summary>
    /// Read-only collection view: callers can count items, fetch one by position or by string ID,
    /// and switch auto-apply for an ID, but cannot add or remove items here.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("A02FD188-0946-4934-BCE1-9F90AEB04EA5")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategiesList {
        
        /// <summary>
        /// Count has no setter. It is the natural bound for a loop over the indexer below.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int Count {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// Without an IndexerName attribute this indexer appears in metadata as the default Item
        /// property. The int index goes to the COM object unchanged, so the valid range and whether
        /// it starts at 0 or 1 are decided there.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ITC_ATMStrategyItem this[[System.Runtime.InteropServices.InAttribute()] int index] {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// This is declared as a method named get_ItemByID and marked SpecialName because C# cannot
        /// declare a named property that takes a string argument. C# code therefore calls it as a
        /// method, while COM sees it as a property getter at DispId 3. The ID is marshaled as a
        /// BSTR, the same form as ITC_ATMStrategyItem.ID.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ITC_ATMStrategyItem get_ItemByID([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ID);
        
        /// <summary>
        /// ClipboardFormat comes back as a BSTR and converts to a managed string. There is no
        /// setter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        string ClipboardFormat {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// _ItemID travels as a BSTR, and _val, a bool with no MarshalAs, is marshaled by default
        /// as a COM VARIANT_BOOL. ITC_ATMStrategyItem.IsAutoApplied has no setter. This method and
        /// the storage's SetAutoApply are the only members here that take an auto-apply bool: this
        /// one by string ID, the storage one by item reference.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAutoApply([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string _ItemID, [System.Runtime.InteropServices.InAttribute()] bool _val);
    }
    
    /// <summary>
    /// Editable store of strategy items: it returns items filtered by slot and type, creates items
    /// from a pattern, and adds, changes and deletes them, always passing items as COM interface
    /// pointers.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("F09792DC-B3BA-48BC-B0A3-A5D429C27320")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategiesStorage {
        
        /// <summary>
        /// With no MarshalAs, the object[] return is marshaled as a SAFEARRAY of VARIANTs. Each
        /// element therefore arrives as object and must be cast, for example to
        /// ITC_ATMStrategyItem, and the cast throws InvalidCastException if the underlying COM
        /// object does not support that interface. Both _slot and _type are passed unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object[] GetItems([System.Runtime.InteropServices.InAttribute()] int _slot, [System.Runtime.InteropServices.InAttribute()] ETM_ATMStrategyType _type);
        
        /// <summary>
        /// CreateFrom takes a pattern item and returns an ITC_ATMStrategyItem reference.
        /// CreateFromAndAdd, by contrast, returns nothing.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ITC_ATMStrategyItem CreateFrom([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _pattern);
        
        /// <summary>
        /// Add returns nothing, so the caller gets no new reference from this call. AddSync at
        /// DispId 16 takes the same argument and returns an item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Add([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        
        /// <summary>
        /// Change and Delete identify their target only by the interface pointer passed in; unlike
        /// the list's SetAutoApply, no separate string ID is sent.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Change([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Delete([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
        
        /// <summary>
        /// _slot is the same kind of int slot that GetItems filters on and that
        /// ITC_ATMStrategyItem.Slot holds, and _desc goes as a BSTR. The method returns nothing, so
        /// no reference to what it adds comes back from this call.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void CreateFromAndAdd([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _pattern, [System.Runtime.InteropServices.InAttribute()] int _slot, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string _desc);
        
        /// <summary>
        /// This overload takes the item interface rather than the string ID used by
        /// ITC_ATMStrategiesList.SetAutoApply. _val is marshaled as a VARIANT_BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SetAutoApply([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _Item, [System.Runtime.InteropServices.InAttribute()] bool _val);
        
        /// <summary>
        /// This is declared last, so it occupies the final vtable slot of the interface even though
        /// its behaviour sits beside Add. New members must go after it to keep the existing slots
        /// in place.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ITC_ATMStrategyItem AddSync([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITC_ATMStrategyItem _val);
    }
    
    /// <summary>
    /// Shape interface with a count of legs, an indexer named Leg, and read-write stop-order
    /// parameters. ITC_ATMStrategyTrailingStop has the same layout with a different leg type.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("9F401C31-C521-4FB9-ACDD-7A56298AEE49")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyBrackets {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int LegsCount {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// IndexerName makes the metadata property Leg, with accessor get_Leg, while C# code still
        /// writes brackets[idx]. idx is passed unchanged, and LegsCount gives the number of legs to
        /// iterate.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.IndexerName("Leg")]
        ITC_ATMStrategyBracketsLegs this[[System.Runtime.InteropServices.InAttribute()] int idx] {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// ATM_SLOrderParams is also used by ITC_ATMStrategyBreakEven, ITC_ATMStrategyStopLoss and
        /// ITC_ATMStrategyTrailingStop. The getter and setter take two consecutive vtable slots in
        /// that order, and the In attribute marks the assigned value as input only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        ATM_SLOrderParams StopOrderParams {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// One leg of a bracket. The two flags and the two level objects are read-only; only Quantity
    /// can be assigned through this interface.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("ED22DBA2-ED75-475E-885B-507766EEC5CE")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyBracketsLegs {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        bool IsActive {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        bool IsExecuted {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// ProfitTargetLevel and StopLossLevel return ITC_ATM_Level2 interface pointers. They have
        /// no setters, so the level objects cannot be replaced through this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        ITC_ATM_Level2 ProfitTargetLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        ITC_ATM_Level2 StopLossLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// This Quantity is typed ATM_Quantity, unlike the uint Quantity on
        /// ITC_ATMStrategyBreakOut, ITC_ATMStrategyBreakOutFade and ITC_ATMStrategyFade. Code that
        /// copies quantities between these interfaces has to convert between the two types.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        ATM_Quantity Quantity {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Break-even shape: a profit-target level, a break-even level, and read-write stop-order
    /// parameters.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("01721F8F-F000-49AA-96EB-0DE7DB34A623")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyBreakEven {
        
        /// <summary>
        /// This is the only member in these interfaces typed ITC_ATM_Level rather than
        /// ITC_ATM_Level2. Code written against the Level2 profit targets of
        /// ITC_ATMStrategyProfitTarget or the bracket legs will not fit it unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ITC_ATM_Level ProfitTargetLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ITC_ATM_Level2 BreakEvenLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        ATM_SLOrderParams StopOrderParams {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// ITC_ATMStrategyFade has the same members at the same DispIds: BuyLevel 1, SellLevel 2,
    /// Quantity 3. Its GUID differs, though, so an object reached through one can be cast to the
    /// other only if it also supports that interface.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("21CCF1B0-9D02-4D20-B1F7-4273FE55BE49")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyBreakOut {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ITC_ATM_Level2 BuyLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ITC_ATM_Level2 SellLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Quantity is an unsigned 32-bit value, so assigning from a C# int needs a cast. In an
        /// unchecked context, (uint)(-1) becomes 4294967295 and is sent as that large count; in a
        /// checked context, the same cast throws OverflowException before any call is made.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        uint Quantity {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Break-out-fade shape: a stop level, a limit level, and the same uint Quantity as
    /// ITC_ATMStrategyBreakOut at DispId 3.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("EC2FE6BB-B364-4644-9972-067961B5F31E")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyBreakOutFade {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ITC_ATM_Level2 StopLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ITC_ATM_Level2 LimitLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        uint Quantity {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Every property here is read-write, so the interface holds ten accessor slots in get/set
    /// pairs in declaration order. The interface itself sets no ranges for the prices or any link
    /// between Price and the bid and ask.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("F0279C6B-3021-4534-B13A-7B0F489FD7D5")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyContext {
        
        /// <summary>
        /// AskPrice and BidPrice are plain doubles passed by value in both directions. Nothing in
        /// this declaration checks, for example, that AskPrice is not below BidPrice.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        double AskPrice {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        double BidPrice {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Action is typed ETM_OrderAction and has no MarshalAs, so it crosses with that type's
        /// default marshaling.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        ETM_OrderAction Action {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        double Price {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Symbol has no MarshalAs either, so MTPA_MCSymbolInfo2 uses its default marshaling for
        /// both reading and assigning.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        MTPA_MCSymbolInfo2 Symbol {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Fade shape with the same three members and DispIds as ITC_ATMStrategyBreakOut but a separate
    /// GUID; see that interface for the uint Quantity cast behaviour.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("1BE91AEC-98AC-4487-8590-92C0A3EB6D59")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyFade {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ITC_ATM_Level2 BuyLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ITC_ATM_Level2 SellLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        uint Quantity {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Item handed out by the storage and the list, and passed back to the storage's CreateFrom,
    /// Add, Change, Delete and SetAutoApply. Only Slot and AsVariant have setters; every other
    /// property is read-only through this interface.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("A7621065-0F88-4A8C-BFB2-A9F649F50BB8")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyItem {
        
        /// <summary>
        /// ID comes back as a BSTR string. It is the form get_ItemByID and
        /// ITC_ATMStrategiesList.SetAutoApply expect, not the long ID of ITC_ATMActiveStrategy.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        string ID {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ETM_ATMStrategyType Type {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        bool IsTemplate {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// Slot is the same int that GetItems filters on and that CreateFromAndAdd receives. It is
        /// one of the two properties an item lets callers change.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int Slot {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        int OrdinalNumber {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        bool IsExit {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(6)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        bool IsAutoApplied {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            get;
        }
        
        /// <summary>
        /// UnmanagedType.Struct on an object marshals it as a COM VARIANT in both directions. For
        /// example, assigning a C# int sends VT_I4 and assigning a string sends VT_BSTR. Reading
        /// converts whatever VARIANT the COM object returns into the matching managed type, so
        /// callers must check the runtime type before casting.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        object AsVariant {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        string Name {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// The method returns a bool and fills _order through an out parameter that is marshaled
        /// back after the call. Its DispId 10 falls between the Name and FriendlyDescription
        /// properties, and it keeps that position in the vtable as well.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool CanBePlacedAsOrder([System.Runtime.InteropServices.OutAttribute()] out MTPA_SOrder3 _order);
        
        /// <summary>
        /// FriendlyDescription is declared after CanBePlacedAsOrder, so its getter slot follows
        /// that method's slot. Read-only and returned as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        string FriendlyDescription {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(11)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// DispId 20 is the highest in the interface, and the member sits last in the vtable. As on
        /// ITC_ATMActiveStrategy, the IDispatch object is cast to a shape interface, which queries
        /// by GUID and throws InvalidCastException if unsupported.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        object ATMStrategyType {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(20)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }
    
    /// <summary>
    /// The smallest shape: a single read-only ITC_ATM_Level2 profit-target level at DispId 1.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("676D1672-DC68-4CDC-979F-B0DFEB5AADF5")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyProfitTarget {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ITC_ATM_Level2 ProfitTargetLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Stop-loss shape: a read-only stop level plus read-write stop-order parameters, the latter at
    /// DispId 2 here rather than 3 as on the bracket, break-even and trailing shapes.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("3DF354A3-AB98-475F-81AB-45BF43C7BDD6")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyStopLoss {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        ITC_ATM_Level2 StopLevel {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        ATM_SLOrderParams StopOrderParams {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Trailing-stop shape laid out like ITC_ATMStrategyBrackets, with LegsCount, a Leg indexer and
    /// StopOrderParams at DispIds 1 to 3. Its legs are ITC_ATMStrategyTrailingsLegs rather than
    /// ITC_ATMStrategyBracketsLegs.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.GuidAttribute("75933FAC-B8A5-4D8D-9576-304726F16FD4")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ITC_ATMStrategyTrailingStop {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int LegsCount {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// As on the bracket shape, IndexerName exposes this as the Leg property while C# uses
        /// trailing[idx]. The index goes to the COM object unchanged, bounded by LegsCount.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.IndexerName("Leg")]
        ITC_ATMStrategyTrailingsLegs this[[System.Runtime.InteropServices.InAttribute()] int idx] {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Stop-order parameters are read-write here as well. The setter's slot comes after the
        /// getter's and is the last slot of the interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        ATM_SLOrderParams StopOrderParams {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(3)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
}
#pragma warning restore 1591
