/*
 * Holds one constant GUID string in a static class for shared use.
 */
using System;

namespace IxteTo.GuidsDefinitions
{
    public static class GUIDS
    {
        public const String CLSID_CustomResolutionsManager = "dc10dcff-bab7-4ac9-ae8c-a2a8faabbe05";
    }
}
