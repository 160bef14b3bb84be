/*
 * Holds a shared, mutable map from restore error kinds to message text.
 */
using System;
using System.Collections.Generic;

namespace OBRITIA
{
    public static class RestoredErrorsHelper
    {
        public static Dictionary<TypeRestoredError, String> Errors = new Dictionary<TypeRestoredError, String>();
    }
}
