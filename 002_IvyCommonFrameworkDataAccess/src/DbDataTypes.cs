namespace Ivy.Common.Framework.DataAccess
{
    /*
     * This class contains the string representation of the various datatypes to be used in database.
     * This information is very handy when Enitites are serialized to the database.
     * The Entity Schema will contain the data in an escaped xml, the names contained in the schema are what are defined in this class.
     * These names can be used then appropriately in the service/ui tiers for various purposes.
     */
    public static class DbDataTypes
    {
        /// <summary>
        /// Values are lower-case SQL Server type names as they appear in a serialized entity
        /// schema.
        /// </summary>
        public const string Int = "int";
        public const string Bit = "bit";
        public const string DatetTime = "datetime";
        public const string VarChar = "varchar";
    }
}
