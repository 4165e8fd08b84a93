/*
 * Gives fixed names for the columns of the schema table that DbDataReader.GetSchemaTable returns,
 * so code reading the DataRow list from DataAccessProviderUtility.GetTableColumnList can index
 * each row by a named constant rather than a literal string.
 */
namespace Ivy.Common.Framework.DataAccess
{
    /// <summary>
    /// Each value equals its constant's name; a column a provider leaves out makes row[name] throw,
    /// so check Table.Columns.Contains first.
    /// </summary>
    public static class DbTableSchemaNames
    {
        /* The general items*/
        public const string ColumnName = "ColumnName";
        /// <summary>
        /// Zero-based position in the SELECT result, e.g. 0 for the first column.
        /// </summary>
        public const string ColumnOrdinal = "ColumnOrdinal";
        public const string ColumnSize = "ColumnSize";
        public const string NumericPrecision = "NumericPrecision";
        public const string NumericScale = "NumericScale";
        public const string IsUnique = "IsUnique";
        public const string IsKey = "IsKey";
        public const string BaseServerName = "BaseServerName";
        public const string BaseCatalogName = "BaseCatalogName";
        public const string BaseColumnName = "BaseColumnName";
        public const string BaseSchemaName = "BaseSchemaName";
        public const string BaseTableName = "BaseTableName";
        /// <summary>
        /// Holds a System.Type, not a database type string like those in DbDataTypes.
        /// </summary>
        public const string DataType = "DataType";
        public const string AllowDBNull = "AllowDBNull";
        public const string ProviderType = "ProviderType";
        public const string IsAliased = "IsAliased";
        public const string IsExpression = "IsExpression";
        public const string IsIdentity = "IsIdentity";
        public const string IsAutoIncrement = "IsAutoIncrement";
        public const string IsRowVersion = "IsRowVersion";
        public const string IsHidden = "IsHidden";
        public const string IsLong = "IsLong";
        public const string IsReadOnly = "IsReadOnly";

        /* The SQL server specific ones*/
        public const string ProviderSpecificDataType = "ProviderSpecificDataType";
        /// <summary>
        /// Holds the server's type name, e.g. "int" or "varchar", which can be matched against the
        /// DbDataTypes constants.
        /// </summary>
        public const string DataTypeName = "DataTypeName";
        public const string XmlSchemaCollectionDatabase = "XmlSchemaCollectionDatabase";
        public const string XmlSchemaCollectionOwningSchema = "XmlSchemaCollectionOwningSchema";
        public const string XmlSchemaCollectionName = "XmlSchemaCollectionName";
        public const string UdtAssemblyQualifiedName = "UdtAssemblyQualifiedName";
        public const string NonVersionedProviderType = "NonVersionedProviderType";
        public const string IsColumnSet = "IsColumnSet";
    }
}
