/*
 * Combinable flags choosing which parts of a cluster resource's data to load, from basic state up
 * to storage pool details.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    #region Enum

    [Flags]
    public enum ClusterResourceLoadSelection
    {
        None = 0x00,
        Basic = 0x01,
        CommonProperties = 0x02,
        PrivateProperties = 0x04,
        /// <summary>
        /// BasicExtended is 0x07, the three low bits together.
        /// </summary>
        BasicExtended = Basic | CommonProperties | PrivateProperties,
        Dependencies = 0x08, // NSS notification query
        Dependents = 0x10, // NSS notification query
        DependenciesRelation = 0x20, // NSS notification query
        RequiredDependencies = 0x40,
        PossibleOwners = 0x80, // NSS notification query
        Storage = 0x100, // NSS notification query
        StoragePoolInfo = 0x200,
        PoolPhysicalDisksInfo = 0x400,
        /// <summary>
        /// All sets every bit from 0x01 to 0x400, giving 0x7FF, but not Reload.
        /// </summary>
        All = BasicExtended | Dependencies | Dependents | DependenciesRelation | RequiredDependencies | PossibleOwners | Storage | StoragePoolInfo | PoolPhysicalDisksInfo,
        Reload = 1 << 29
    }

    #endregion
}
