/*
 * Defines serializable data-contract base classes for entities and a generic data-access
 * interface. EntityBase carries audit and bookkeeping values (creation and modification stamps,
 * creator and modifier IDs, delete policy, deleted flag, organization, initial keys, workstation),
 * each exposed as a DataMember property. DataEntityBase adds a concurrency timestamp and an
 * EntityState that starts at New. Derived classes call SetEntityStateChangeAttribute from their
 * own code to mark an unchanged entity as changed. IDaoInterface declares insert, update, delete
 * and lookup operations typed by an entity type and a criteria type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ivy.Common.Framework.Base
{
    /// <summary>
    /// Base class for all the core entities
    /// </summary>
    [Serializable()]
    [DataContractAttribute()]
    public class EntityBase
    {
        /// <summary>
        /// New entities allow hard deletion unless switched to SoftDeleteOnly.
        /// </summary>
        private DeleteType lSys_DeleteType = DeleteType.HardDeleteAllowed;
        private DateTime? lSys_DateOfCreation = null;
        private DateTime? lSys_DateOfModification = null;
        /// <summary>
        /// Creator and modifier both start empty and so equal, which lets the first Sys_CreatedByID
        /// assignment copy into the modifier too.
        /// </summary>
        private String lSys_CreatedByID = String.Empty;
        private String lSys_ModifiedByID = String.Empty;
        private Boolean lSys_IsDeleted = false;
        /// <summary>
        /// Stays -1 until an organization is assigned.
        /// </summary>
        private Int32 lSys_OrganizationID = -1;
        private String lSys_InitialPrimaryKeys = String.Empty;
        private String lSys_WorkstationName = "Default";

        [DataMember]
        public DateTime? Sys_DateOfCreation
        {
            get { return lSys_DateOfCreation; }
            set { lSys_DateOfCreation = value; }
        }

        [DataMember]
        public DateTime? Sys_DateOfModification
        {
            get { return lSys_DateOfModification; }
            set { lSys_DateOfModification = value; }
        }

        [DataMember]
        public String Sys_CreatedByID
        {
            get { return lSys_CreatedByID; }
            // Setting the creator also moves a modifier that still equals it, so a new entity starts
            // with both equal while a modifier set on its own is kept.
            set { if (lSys_ModifiedByID == lSys_CreatedByID) { lSys_ModifiedByID = value; } lSys_CreatedByID = value; }
        }

        [DataMember]
        public String Sys_ModifiedByID
        {
            get { return lSys_ModifiedByID; }
            set { lSys_ModifiedByID = value; }
        }

        [DataMember]
        public DeleteType Sys_DeleteType
        {
            get { return lSys_DeleteType; }
            set { lSys_DeleteType = value; }
        }

        [DataMember]
        public Boolean Sys_IsDeleted
        {
            get { return lSys_IsDeleted; }
            set { lSys_IsDeleted = value; }
        }

        [DataMember]
        public Int32 Sys_OrganizationID
        {
            get { return lSys_OrganizationID; }
            set { lSys_OrganizationID = value; }
        }

        [DataMember]
        public String Sys_InitialPrimaryKeys
        {
            get { return lSys_InitialPrimaryKeys; }
            set { lSys_InitialPrimaryKeys = value; }
        }

        [DataMember]
        public String Sys_WorkstationName
        {
            get { return lSys_WorkstationName; }
            set { lSys_WorkstationName = value; }
        }
    }

    /// <summary>
    /// Base class for most of the data entities
    /// </summary>
    [Serializable()]
    [DataContractAttribute()]
    public class DataEntityBase : EntityBase
    {
        /// <summary>
        /// A fresh data entity counts as New, not UnChanged, even though UnChanged is the enum's
        /// zero value.
        /// </summary>
        private EntityState lEntityState = EntityState.New;
        private DateTime? lConcurrencyTimeStamp = null;

        [DataMember]
        public DateTime? ConcurrencyTimeStamp
        {
            get { return lConcurrencyTimeStamp; }
            set { lConcurrencyTimeStamp = value; }
        }
        [DataMember]
        public EntityState EntityState
        {
            get { return lEntityState; }
            set { lEntityState = value; }
        }

        public DataEntityBase()
            : base()
        {
            // Assigns through the property, so a constructed entity reports New.
            EntityState = EntityState.New;
        }
        /// <summary>
        ///  Marks an unchanged entity as changed
        /// </summary>
        protected void SetEntityStateChangeAttribute()
        {
            // Only UnChanged moves to Changed; a New entity stays New and a Deleted one stays
            // Deleted, so later edits never overwrite those states.
            if (lEntityState == EntityState.UnChanged)
            {
                lEntityState = EntityState.Changed;
            }
        }

    }

    [Serializable()]
    public enum DeleteType
    {
        HardDeleteAllowed = 0,
        SoftDeleteOnly = 1,
    }

    [Serializable()]
    public enum EntityState
    {
        /// <summary>
        /// Being 0, UnChanged is what default(EntityState) yields.
        /// </summary>
        UnChanged = 0,
        New = 1,
        Changed = 2,
        Deleted = 3,
    }

    #region Daointerface
    /// <summary>
    /// Implementations receive entities of EntityType and filter queries with a CriteriaEntityType
    /// object; the Boolean results report whether each write succeeded.
    /// </summary>
    public interface IDaoInterface<EntityType, CriteriaEntityType>
    {
        Boolean Insert(EntityType DataEntity);
        Boolean Update(EntityType DataEntity);
        Boolean Delete(EntityType DataEntity);
        /// <summary>
        /// Takes the key as a string, whatever the entity's key type.
        /// </summary>
        EntityType GetByID(String ID);
        List<EntityType> GetAll();
        List<EntityType> GetByCriteria(CriteriaEntityType CriteriaEntity);
    }
    #endregion

}
