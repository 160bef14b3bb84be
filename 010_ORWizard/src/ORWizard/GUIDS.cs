/*
 * Holds the GUID strings of a set of COM interfaces, coclasses, structures and modules for the
 * optimizer, the WF and MO variants, progress dialogs and reports. All of them are compile-time
 * string constants with no logic around them. That lets them feed attribute arguments such as
 * Guid, which need constant expressions. Because const values are copied into each caller at
 * compile time, changing one here needs every consuming assembly rebuilt. System.Guid parsing
 * ignores letter case and accepts the braces on the two module constants, so those parse the same
 * way as the bare entries.
 */
namespace IxteTo.GuidsDefinitions
{
    /// <summary>
    /// Static, so members are read as GUIDS.Name and the class can never be instantiated.
    /// </summary>
    public static class GUIDS 
	{
		// OptManager
        public const string CLSID_DEFINE_COptManagerModule			= "{3cbd37ed-3598-4053-a590-6db9de707b42}";
		/// <summary>
		/// Entries with a _UUID or _CLSID suffix hold bare GUID text without braces, unlike the
		/// CLSID_DEFINE_ module identifiers.
		/// </summary>
		public const string IOptimizableEntity_UUID					= "25c2b4ca-ac34-4a55-91bd-7242fbc97a7e";
		public const string IOptimizer_UUID							= "f31f6182-e9c2-4630-8aa8-58f2c4e494b7";
		public const string IOptimizeManager_UUID					= "a1f1089c-53ed-491d-b493-608b5d85dd0f";
		/// <summary>
		/// Same GUID as the Guid attribute on the IWFOptimizer interop interface, in different
		/// letter case. COM resolves the interface by this value, so the two must change together.
		/// </summary>
		public const string IWFOptimizer_UUID						= "6fe89b33-8178-4753-88fb-5cdd5cb52a15";
		public const string IOptAlgorithmProps_UUID					= "d4a4b472-b640-4673-b80d-9bfd95f5aed1";
		public const string COptimizeManager_CLSID					= "9c084c97-09fa-4b3a-ac36-2084e21c9749";
		public const string IOptimizableSignalContainer_UUID		= "5f49445f-77be-4c38-a3b3-23166979c755";
		public const string IOptimazableInputContainer_UUID			= "77ac5d57-ece3-4650-81af-96584ab0299c";
		public const string COptimizableSignalContainer_CLSID		= "a3217c19-f913-4e11-bc5a-27c496132cae";
		public const string COptimazableInputContainer_CLSID		= "3820e2ca-53b2-416d-8051-8299cbe09e8c";
		public const string CClassicOptimizer_CLSID					= "77b80011-943e-41bb-8a95-a9c24fbb85ec";
		public const string CWFOptimizer_CLSID						= "1409ebb5-91a5-4fa7-8ea6-ba95364371f7";
		public const string IOptimizationWizard_UUID				= "6f666c0b-4d85-451c-b8d9-0e17870cbcaf";
		public const string COptimizationWizard_CLSID				= "58e25eae-1dff-4e54-af52-f7c47e2db90f";
		public const string IResolveDlg_UUID						= "4605b22a-1e2f-4892-968d-e7c10157a502";
		public const string CClassicOptProgressDlg_CLSID				= "15061bc9-6d36-4109-9cd1-785b28d1ca96";
		public const string CWFOptProgressDlg_CLSID					= "d84f158b-c184-4a8f-bf15-050b01418233";
		public const string CMOOptProgressDlg_CLSID						= "296bc354-65a9-4bab-b8a9-79fd653cf199";

		public const string IGAOptAlgorithmPropertiesSelector_UUID	= "5543018b-a871-40b7-acce-251c4f8a0b1b";
		public const string IOptCriteries_UUID						= "e57f0062-b9d5-445b-8366-785831165cfa";

		public const string CMOOptimizer_CLSID						= "c4ab2fca-dc50-42a2-bc6d-69dca211eedc";

		public const string IMOOptimizer_UUID						= "f0674685-813c-4681-95b9-83d7a17b09e2";

		public const string IProgressDlg_UUID						= "f83d8273-760e-4fe4-bcdd-5290eb7eee8d";
		/// <summary>
		/// Equals the Guid attribute on the IProgressInfo interop interface apart from case; keep
		/// both in step.
		/// </summary>
		public const string IProgressInfo_UUID						= "2ced00d1-97c1-48d3-9931-d329b77b948d";
		/// <summary>
		/// Equals the Guid attribute on IWFProgressInfo apart from case, the interface that hands
		/// out an IProgressInfo.
		/// </summary>
		public const string IWFProgressInfo_UUID					= "f9893a35-9008-44f7-9867-5512555cfe3a";
		public const string IMOProgressInfo_UUID					= "4c73c56c-de5a-4ad7-b5d1-c8dea2fbb278";

		public const string CWFOResults_CLSID						= "21aa40c2-3c94-4400-885c-c2c19cf8164d";
		public const string CMOResults_CLSID						= "54e63545-9eb1-44f8-9280-485ce6e6e82b";
		public const string CClassicOptimizationResults_CLSID		= "af1a574d-a9e5-4edb-a860-06609ec83083";
		public const string IMOResults_UUID							= "a80b8a37-f918-4c14-9a46-4fcb51af88c0";

		public const string COptReportSignalContainer_CLSID			= "456849c2-104d-4a93-9d4b-e3162879a663";
		public const string COptReportInputContainer_CLSID			= "c12dec82-fef1-491d-a7b0-e9b55d111484";
		public const string IReportContainer_UUID					= "621fe4c1-744f-41b1-8960-c773acac1fe1";

		public const string CWFOptResultContainer_CLSID				= "fcba0e6a-d860-42f0-b7aa-b47dab5b09f1";
		public const string CMOOptResultContainer_CLSID				= "6cda06b0-cc66-4ad7-87a4-fdf844c95812";

		public const string OM_STRUCT_SWFOParamsBase_UUID			= "86b0fb33-aba4-4874-b595-d369dbdeeb1d";
		public const string OM_STRUCT_SWFOSampleData_UUID			= "fa1c5fb4-9e03-4860-a79e-539166547a28";

		// ORepMan
		public const string CLSID_DEFINE_COptReportModule = "{06d9bc1d-ff47-4562-99de-e5bae7a78fb7}";
		/// <summary>
		/// A plain module name, not a GUID, so passing it to Guid.Parse would throw a
		/// FormatException.
		/// </summary>
		public const string NAME_DEFINE_COptReportModule = "MCOptReport";
		/// <summary>
		/// The ORepMan block puts the kind of identifier in a prefix (CLSID_DEFINE_, UUID_DEFINE_)
		/// rather than a suffix. The stored text has the same bare form.
		/// </summary>
		public const string CLSID_DEFINE_CComOptReport = "284167c8-9797-4a18-965f-05d4748ae53c";
		public const string CLSID_DEFINE_CComWFOReport = "abbbd50e-a112-4734-a8e2-a9b949b6fabb";

		public const string UUID_DEFINE_IOptimizationResultsHelper = "31001abb-a9c4-43b9-93da-d3a421b902a8";
		public const string UUID_DEFINE_IOptimizationReport = "70e49cfa-a972-4951-8465-fc43d118f6df";

		public const string UUID_DEFINE_IWFOResultsHelper = "ed27f5c8-4bd1-44a0-bb86-10ca6ad5056c";
		public const string UUID_DEFINE_IWFOSampleResult = "74acf822-036c-445c-a590-f806ca74c479";
		
		public const string COptimizationReportCLSID = "75b70fbe-124f-4bcf-a9aa-ecd70aa3afb0";
		public const string CWFOReportCLSID = "f3a29d91-4c73-4531-abaf-66542cb8f075";
		public const string CMatrixWFOReport = "7e11e764-ac0a-4362-84b7-dd16a97cca7b";
    }
}
