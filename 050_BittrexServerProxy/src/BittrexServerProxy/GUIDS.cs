/*
 * Holds fixed GUID strings as compile-time constants, in two groups of three, for other code to
 * reference by name.
 */
namespace IxteTo.GuidsDefinitions {
    public static class GUIDS {

        /// <summary>
        /// Only the two module constants keep curly braces, so code comparing these strings must
        /// allow for both forms.
        /// </summary>
        public const string CBittrexDFProxyModule = "{971c2c21-0ca0-4e3d-9556-3d68267b8d92}";
        public const string CBittrexDFProxyClass = "c8b81ebb-218e-49e2-9cbc-d66226c75313";
        public const string CBittrexDFImpl = "b6e200a8-c6b9-409b-b99a-51b8bfacea36";


        public const string CLSID_BittrexServerHost_MODULE = "{6dae216d-0ea9-4aec-a0b3-0a9be86c1f22}";
        public const string UUID_IBittrexServerHost = "779bda5e-cc72-4da3-8311-8a804ac5132b";
        public const string CLSID_CBittrexServerHost = "289b55ca-b76d-4d09-9e79-fc470c7da4ad";
    }
}
