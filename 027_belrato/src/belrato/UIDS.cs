/// <summary>
/// Eight GUID strings are kept as compile-time constants so that other code can use each one by
/// name. Because they are const strings rather than computed values, they can also appear in
/// attribute arguments.
/// </summary>
class BC_UIDS
{
	public const string UUID_DEFINE_TypeLib				= "2e6c9655-774a-4f36-a2db-2af343c62e80";
	public const string UUID_DEFINE_BCContractData		= "610ce44a-c47b-47b8-8b26-c62f9ec94376";
	public const string UUID_DEFINE_BCRTData			= "7db3df38-3787-4692-993f-da6b0ae1446c";
	public const string UUID_DEFINE_BELRATOInterface		= "2cb92a22-ffef-409c-b89c-58fcccb36cb4";
	public const string UUID_DEFINE_BELRATOEvents		= "75b9eaf3-4ad0-4e91-a00e-e6120c3ca152";
	public const string UUID_DEFINE_BC_APIHTEvents		= "f54be119-03a7-4366-b3b0-b1f80ef0c6de";
	public const string UUID_DEFINE_BC_APIHTEvents2		= "01fec872-c47a-4f0b-ba51-fdaffc4e85fd";
	public const string UUID_DEFINE_BELRATOClass			= "c1a70828-8fe9-438d-ac2a-fb67866e57cb";
}
