/*
 * Holds the GUID strings used by COM attributes on the plugin's interfaces, classes and structs.
 * Because they are constants, they can appear in attribute arguments such as
 * Guid(GUIDS.CLSID_DEFINE_ConnectionParams).
 */
using IxteTo.GuidsDefinitions;

namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {

        #region Hosting Class Definition

        public const string CLSID_DEFINE_BridaRoPluginPlugin = "2b93d60f-0525-4b77-bf43-33b75ca71080";

        #endregion

        #region Trader Server Definition

        public const string CLSID_DEFINE_BridaRoPlugin = "6a79c3b3-7ebe-4ab8-948c-b011db29e109";

        #endregion


        /// <summary>
        /// Same value as the literal in the Guid attribute on BridaRoPropertiesWindow.
        /// </summary>
        public const string CLSID_DEFINE_PropWindow = "d433000a-0a02-4fc2-9e5e-89a0c89caf86";

        public const string CLSID_DEFINE_ConnectionParams = "05d5f371-2a30-480d-a5df-643b3366f3e2";
        public const string CLSID_DEFINE_AdditionalParams = "deae3d60-68f5-4c74-9245-1d726cf4fbdc";

        /// <summary>
        /// Unlike the other constants, this one is written inside braces.
        /// </summary>
        public const string CLSID_BridaRoServer = "{91798526-ceaf-4caa-9db3-00adc48030e5}";
        public const string UUID_IBridaRoServerHost = "5bc3517e-3645-4612-bf12-9840e462ffb0";
        public const string UUID_CBridaRoServerHost = "82d5afba-f322-40e4-a5f6-cabac6cc488f";

    }
}
