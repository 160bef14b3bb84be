/*
 * Carries a single record count in the public field __count.
 */
using System;

namespace RestApi20.DataTypes
{
    public class CountOfRecordsData
    {
        public Int64 __count;
    }
}
