/*
 * Serializable enum with four fixed integer values for an entity's change state.
 */
using System;

namespace Ivy.Common.Framework.Base
{
    /// <summary>
    /// Entity status
    /// </summary>
    [Serializable]
    public enum EntityStatus
    {
        /// <summary>
        /// Zero is the enum default, so unassigned statuses read as UnChanged.
        /// </summary>
        UnChanged = 0,
        New = 1,
        Changed = 2,
        Deleted = 3
    }
}
