using System;
using System.Text;
using System.Data;
using System.Data.Common;
using Ivy.Common.Framework.Base;

namespace Ivy.Common.Framework.DataAccess
{
    /// <summary>
    /// This class provides common implementations for Database related methods
    /// </summary>
    public static class DatabaseCommon
    {
        /// <summary>
        /// Retuns the SQLCommand text that can be used for inserting data
        /// </summary>
        /// <returns></returns>
        public static string InsertSQlCommandTextForFieldsDataEntityBase()
        {
            // The field list and the value list are spliced into one INSERT, so both must keep the
            // same nine columns in the same order.
            StringBuilder fields = new StringBuilder();

            // Position matters: the first entry here pairs with the first entry of
            // InsertSQlCommandTextForParameterDataEntityBase, and so on down both lists.
            fields.Append("[Sys_DateOfCreation], ");
            fields.Append("[Sys_DateOfModification], ");
            fields.Append("[Sys_CreatedByID], ");
            fields.Append("[Sys_ModifiedByID], ");
            fields.Append("[Sys_DeleteType], ");
            fields.Append("[Sys_IsDeleted], ");
            fields.Append("[Sys_OrganizationID], ");
            fields.Append("[Sys_InitialPrimaryKeys], ");
            // The last column has no trailing comma, so a caller appending further columns must
            // add its own separator first.
            fields.Append("[Sys_WorkstationName] ");

            return fields.ToString();
        }


        /// <summary>
        /// Retuns the SQLCommand text that can be used for inserting data
        /// </summary>
        /// <returns></returns>
        public static string InsertSQlCommandTextForParameterDataEntityBase()
        {
            // This list lines up by position with InsertSQlCommandTextForFieldsDataEntityBase;
            // adding or moving an entry in one without the other shifts every value into the wrong
            // column.
            StringBuilder parameters = new StringBuilder();

            parameters.Append("@Sys_DateOfCreation, ");
            // The creation parameter fills the modification column as well, so a new row starts
            // with both dates equal.
            parameters.Append("@Sys_DateOfCreation, ");
            parameters.Append("@Sys_CreatedByID, ");
            parameters.Append("@Sys_ModifiedByID, ");
            parameters.Append("@Sys_DeleteType, ");
            // A new row is written as not deleted by a literal 0 rather than a parameter, so no
            // @Sys_IsDeleted is needed on insert.
            parameters.Append("0, ");
            parameters.Append("@Sys_OrganizationID, ");
            parameters.Append("@Sys_InitialPrimaryKeys, ");
            parameters.Append("@Sys_WorkstationName ");

            return parameters.ToString();
        }
        /// <summary>
        /// Inserts the default parameters for with DatEntityBase properties.
        /// This method can be used to insert into System fields
        /// </summary>
        /// <param name="pDbCommand"></param>
        /// <param name="pDataEntity"></param>
        /// <returns></returns>
        public static DbCommand InsertStoredProcForParameterDatEntityBase(DbCommand pDbCommand, DataEntityBase pDataEntity)
        {
            // Only an empty creator is rejected here; a null one passes this check.
            if (pDataEntity.Sys_CreatedByID == string.Empty)
            {
                throw new SystemException("DAO Error:- New [" + pDataEntity.GetType().ToString() + "] Entity is being inserted without [Sys_CreatedByID]");
            }

            /* Add System parameters here*/
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_ModifiedByID", ParameterDirection.Input, DbType.String, pDataEntity.Sys_ModifiedByID);
            // No date parameters are added, so a command built with the insert text must supply
            // @Sys_DateOfCreation itself.
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_CreatedByID", ParameterDirection.Input, DbType.String, pDataEntity.Sys_CreatedByID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_DeleteType", ParameterDirection.Input, DbType.Int32, System.Convert.ToInt32(pDataEntity.Sys_DeleteType));
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_OrganizationID", ParameterDirection.Input, DbType.Int32, pDataEntity.Sys_OrganizationID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_InitialPrimaryKeys", ParameterDirection.Input, DbType.String, pDataEntity.Sys_InitialPrimaryKeys);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_WorkstationName", ParameterDirection.Input, DbType.String, pDataEntity.Sys_WorkstationName);
            

            return pDbCommand;
        }

        /// <summary>
        /// Inserts the default Stored Procedure parameters for with DatEntityBase properties.
        /// This method can be used to update into System fields
        /// </summary>
        /// <param name="pDbCommand"></param>
        /// <param name="pDataEntity"></param>
        /// <returns></returns>
        public static DbCommand UpdateStoredProcForParameterDatEntityBase(DbCommand pDbCommand, DataEntityBase pDataEntity)
        {
            // Only an empty modifier is rejected; a null one passes this check. The message says
            // inserted although this is an update.
            if (pDataEntity.Sys_ModifiedByID == string.Empty)
            {
                throw new SystemException("DAO Error:- Update [" + pDataEntity.GetType().ToString() + "] Entity is being inserted without [Sys_ModifiedByID]");
            }

            /* Add System parameters here*/
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_ModifiedByID", ParameterDirection.Input, DbType.String, pDataEntity.Sys_ModifiedByID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_DeleteType", ParameterDirection.Input, DbType.Int32, System.Convert.ToInt32(pDataEntity.Sys_DeleteType));
            // Unlike insert, update sends the delete flag as a parameter, so the update text must
            // declare @Sys_IsDeleted.
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_IsDeleted", ParameterDirection.Input, DbType.Boolean, pDataEntity.Sys_IsDeleted);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_OrganizationID", ParameterDirection.Input, DbType.Int32, pDataEntity.Sys_OrganizationID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_InitialPrimaryKeys", ParameterDirection.Input, DbType.String, pDataEntity.Sys_InitialPrimaryKeys);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_WorkstationName", ParameterDirection.Input, DbType.String, pDataEntity.Sys_WorkstationName);
            

            return pDbCommand;
        }

        /// <summary>
        /// Inserts the default Stored Procedure parameters for with DatEntityBase properties.
        /// This method can be used for DELETEING
        /// </summary>
        /// <param name="pDbCommand"></param>
        /// <param name="pDataEntity"></param>
        /// <returns></returns>
        public static DbCommand DeleteStoredProcdureForParameterDataEntity(DbCommand pDbCommand, DataEntityBase pDataEntity)
        {
            // Delete records who removed the row, so it needs a modifier just as update does.
            if (pDataEntity.Sys_ModifiedByID == string.Empty)
            {
                throw new SystemException("DAO Error:- Update [" + pDataEntity.GetType().ToString() + "] Entity is being deleted without [Sys_ModifiedByID]");
            }

            /* Add System parameters here*/
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_ModifiedByID", ParameterDirection.Input, DbType.String, pDataEntity.Sys_ModifiedByID);
            // The delete type is passed as the enum itself here, not converted to Int32 as in the
            // other methods.
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_DeleteType", ParameterDirection.Input, DbType.Int32, pDataEntity.Sys_DeleteType);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_OrganizationID", ParameterDirection.Input, DbType.Int32, pDataEntity.Sys_OrganizationID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_InitialPrimaryKeys", ParameterDirection.Input, DbType.String, pDataEntity.Sys_InitialPrimaryKeys);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_WorkstationName", ParameterDirection.Input, DbType.String, pDataEntity.Sys_WorkstationName);


            return pDbCommand;
        }

        /// <summary>
        /// This method inserts default parameters for "GetByCriteria" store procedure, since there can be more than one parameters with same name.
        /// </summary>
        /// <param name="pDbCommand"></param>
        /// <param name="pEntityBase"></param>
        /// <returns></returns>
        public static DbCommand DefaultStoredProcParameterValuesForGetByCriteria( DbCommand pDbCommand, EntityBase pEntityBase)
        {
            /* Add System parameters here*/
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_DateOfCreation", ParameterDirection.Input, DbType.DateTime, pEntityBase.Sys_DateOfCreation);
            // All system values, dates included, are added here because a criteria search may
            // filter on any of them.
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_DateOfModification", ParameterDirection.Input, DbType.DateTime, pEntityBase.Sys_DateOfModification);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_ModifiedByID", ParameterDirection.Input, DbType.String, pEntityBase.Sys_ModifiedByID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_CreatedByID", ParameterDirection.Input, DbType.String, pEntityBase.Sys_CreatedByID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_DeleteType", ParameterDirection.Input, DbType.Int32, Convert.ToInt32(pEntityBase.Sys_DeleteType));
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_OrganizationID", ParameterDirection.Input, DbType.Int32, pEntityBase.Sys_OrganizationID);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_InitialPrimaryKeys", ParameterDirection.Input, DbType.String, pEntityBase.Sys_InitialPrimaryKeys);
            DataAccessProviderUtility.AddParameter(pDbCommand, "@Sys_WorkstationName", ParameterDirection.Input, DbType.String, pEntityBase.Sys_WorkstationName);

            return pDbCommand;
        }

        /// <summary>
        /// Converts the Data reader to Entity
        /// </summary>
        /// <param name="pDataEntityBase"></param>
        /// <param name="pDbDataReader"></param>
        public static void TranslateSystemFieldsFromReaderToEntity(DataEntityBase pDataEntityBase, DbDataReader pDbDataReader)
        {
            // Convert.ToDateTime throws on DBNull, so both date columns must be non-null in every
            // row read back.
            pDataEntityBase.Sys_DateOfCreation = Convert.ToDateTime(pDbDataReader["Sys_DateOfCreation"]);
            pDataEntityBase.Sys_DateOfModification = Convert.ToDateTime(pDbDataReader["Sys_DateOfModification"]);
            pDataEntityBase.Sys_CreatedByID = Convert.ToString(pDbDataReader["Sys_CreatedByID"]);
            pDataEntityBase.Sys_ModifiedByID = Convert.ToString(pDbDataReader["Sys_ModifiedByID"]);
            // A direct cast unboxes the column, so it must come back as Int32 for this to succeed;
            // a null or another numeric type throws.
            pDataEntityBase.Sys_DeleteType = (DeleteType)pDbDataReader["Sys_DeleteType"];
            pDataEntityBase.Sys_IsDeleted = Convert.ToBoolean(pDbDataReader["Sys_IsDeleted"]);
            pDataEntityBase.Sys_OrganizationID = Convert.ToInt32(pDbDataReader["Sys_OrganizationID"]);
            pDataEntityBase.Sys_InitialPrimaryKeys = Convert.ToString(pDbDataReader["Sys_InitialPrimaryKeys"]);
            pDataEntityBase.Sys_WorkstationName = Convert.ToString(pDbDataReader["Sys_WorkstationName"]);
            /* Update Time stamp*/
            pDataEntityBase.ConcurrencyTimeStamp = Convert.ToDateTime(pDbDataReader["Sys_DateOfModification"]);


            /* Reset the New Entity flag if it was a new row, to Resolve after save btn clicked*/
            pDataEntityBase.EntityState = EntityState.UnChanged;
        }

    }
}
