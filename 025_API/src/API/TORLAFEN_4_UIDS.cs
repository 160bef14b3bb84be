/// <summary>
/// Holds fixed identifier strings in the hexadecimal 8-4-4-4-12 GUID layout, one per named
/// definition, so other code can refer to each identifier by name instead of repeating the literal.
/// The class has no state and no methods, and every member is a public const string. That makes
/// each value a compile-time constant, usable wherever C# requires one (such as an attribute
/// argument), and it is copied into any assembly that references it when that assembly is compiled.
/// Because the class is internal, only its own assembly can use these names.
/// </summary>
internal class TORLAFEN_UIDS
{
    /// <summary>
    /// Each value here differs from every other value in the class, so a name maps to exactly one
    /// identifier. Changing a value reaches referencing code only when that code is recompiled.
    /// </summary>
    public const string UUID_DEFINE_TypeLib = "538586aa-7f4b-4eb3-84c6-a17b7cf2f0a5";

    public const string UUID_DEFINE_OECDOMData = "b8d9600d-df96-48e5-9940-0ed6af4ff091";

    public const string UUID_DEFINE_TORLAFENOrderType = "711be032-35ec-4279-a2d7-f78bd44a4311";

    public const string UUID_DEFINE_TORLAFENOrderState = "a1989816-b5a3-42f8-96fb-b390375787d7";

    public const string UUID_DEFINE_TORLAFENOrderTIF = "67954da3-b263-402f-87b4-0c3577491c33";

    public const string UUID_DEFINE_TORLAFENOrderAddParams = "4ffed6e3-c18d-4db3-8aec-277e95950f35";

    public const string UUID_DEFINE_TORLAFENOrderParams = "893cfdf2-0fb7-4929-8286-7678017a9464";

    public const string UUID_DEFINE_TORLAFENOrderBaseData = "10ec177e-cacd-4f33-bcda-f8d0b52cf29a";

    public const string UUID_DEFINE_TORLAFENOrderCollType = "666762fe-3d6e-4bf1-8bed-b9282351398a";

    public const string UUID_DEFINE_TORLAFENOrderCollParams = "b35f8858-b26b-404d-b788-42ec78e16ee8";

    public const string UUID_DEFINE_TORLAFENConnectParams = "50e89ee7-6df4-4500-a876-99e050e902d6";

    public const string UUID_DEFINE_TORLAFENHistoryType = "e1275d52-3fea-46d3-a089-ee55b039880e";

    public const string UUID_DEFINE_TORLAFENHistoryRequestParams = "8fb23bda-2073-4188-a01c-b005d137cec8";

    public const string UUID_DEFINE_OECRTData = "b0aaf9c4-e4ec-45b0-ac31-7c0878dd04ef";

    public const string UUID_DEFINE_TORLAFENDataInfo = "6d55ba9e-f70b-4351-9692-a976c6ee73d5";

    public const string UUID_DEFINE_TORLAFENTickData = "a61c66dd-a928-489f-83ff-89cecbcfea6c";

    public const string UUID_DEFINE_TORLAFENTradeType = "4ce629ed-307a-4a35-85cf-7aedc27f64e5";

    public const string UUID_DEFINE_TORLAFENBarData = "d7b973e1-b5f1-4523-95fb-8be2f47b1b19";

    public const string UUID_DEFINE_TORLAFENContractType = "accce8e8-2f15-40c0-8ca1-d3328c6ca583";

    public const string UUID_DEFINE_TORLAFENContractData = "387543fc-2571-4a3c-a20c-653f2d27e099";

    public const string UUID_DEFINE_TORLAFENSubscrType = "e7ee25b1-db58-4a52-816b-1cc400ddeae8";

    public const string UUID_DEFINE_TORLAFENReplayType = "dcd24f7c-8a05-4eaa-ab5a-377fe3c18285";

    public const string UUID_DEFINE_TORLAFENOrderStateEvent = "9fb1bfd8-05a7-4414-8fd4-cc6e66525184";

    public const string UUID_DEFINE_TORLAFENOrderFill = "798839bf-e885-4dd0-8f76-ac572f633f9e";

    public const string UUID_DEFINE_TORLAFENOrderFilledEvent = "5e11cd6f-f7f5-4906-a4b5-c70cbe64f47e";

    public const string UUID_DEFINE_TORLAFENOrderConfirmedEvent = "4ec07b1a-ca6a-45b2-b8dd-647c8e689804";

    public const string UUID_DEFINE_TORLAFENAvgPositionChangedEvent = "a33a627b-5c0c-42b0-aa0c-1a8a4ed7f301";

    /// <summary>
    /// The two API4 entries use the same string layout as the data definitions above them, and only
    /// the name prefix differs.
    /// </summary>
    public const string UUID_DEFINE_API4Interface = "4e3008c1-0608-4bd9-b473-65d60aaaf5f6";

    public const string UUID_DEFINE_API4Events = "a8b40262-6fea-449d-93a9-409fb8730d9c";

    /// <summary>
    /// Only this constant carries the CLSID_ prefix instead of UUID_. Its value has the same
    /// format, without braces.
    /// </summary>
    public const string CLSID_DEFINE_APIClass = "bd2b290d-f2db-4274-a24c-85e3f9b323c2";
}
