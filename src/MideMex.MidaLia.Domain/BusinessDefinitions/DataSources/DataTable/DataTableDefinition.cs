/*
 * Describes a user-defined table: its code, flags, owning modules, data source and the collection
 * of field definitions that DataTableSchemaManager compares to build schema operations.
 * InitBusinessFields fills that collection with fixed system columns. It always adds an Id and,
 * for business tables, seven audit and soft-delete columns. Each of these columns is marked
 * IsSystemField, which later keeps the schema comparison from altering or dropping it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// DataTableFields has no initializer, so the collection must be assigned before InitBusinessFields
/// runs, since that method calls All and Add on it directly.
/// </summary>
public class DataTableDefinition
    : FullAuditedAggregateRoot<Guid>,IHasDataModule,
    IHasDataSource ,IMultiTenant,IMustHaveAppModule
{
    /// <summary>
    /// 表名 
    /// </summary>
    public required string Title { get; set; }
    /// <summary>
    /// 表代码 
    /// </summary>
    public required string Code { get; set; }
    /// <summary>
    /// 是否参与辅助代码生成（Dto、BLL、MVC）
    /// </summary>
    public bool IsDataView { get; set; } = false;
    /// <summary>
    /// 是否为业务表，如果是的话，将包含基本的创建、修改字段。如果不是根据实际表字段
    /// </summary>
    public bool IsBusinessTable { get; set; } = false;
    /// <summary>
    /// 是否为流程表，如果是的话，将包含流程的基本字段
    /// </summary>
    public bool IsWorkFlowTable { get; set; } = false;
    /// <summary>
    /// 表模块类型
    /// </summary>
    public Guid DataTableModuleId { get; set; }
    /// <summary>
    /// 表字段
    /// </summary>
    public virtual ICollection<DataTableField> DataTableFields { set; get; }
    /// <summary>
    /// 排序
    /// </summary>
    public int SortNo { get; set; }
    /// <summary>
    /// 是否参与导入导出
    /// </summary>
    public bool IsImport { get; set; }= false;
    /// <summary>
    /// 数据源
    /// </summary>
    public Guid DataSourceId { get; set; }
    /// <summary>
    /// 数据模块
    /// </summary>
    public Guid DataModuleId { get; set; }
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块标识
    /// </summary>
    public Guid AppModuleId { get; set; }
    /// <summary>
    /// 初始化基础字段：完善字段标识
    /// </summary>
    public void InitBusinessFields()
    {
        //初始化Id
        if (DataTableFields.All(a => a.Code != "Id"))
            DataTableFields.Add(new DataTableField()
            {
                Title = "Id",
                Code = "Id",
                TableFieldType = TableFieldType.Guid,
                IsUniqueValue = true,
                ValueTakingType = ValueTakingType.Disable,
                IsSystemField = true,SortNo=-999
            });
        // Id is added above whatever this flag says; only business tables also get the creation,
        // modification and deletion columns below. Each check is an exact, case-sensitive code
        // match, so a user field named "creationtime" does not stop the standard column from being
        // added.
        if (IsBusinessTable)
        {
            // A column is added only when no existing field has the same code, so a second call
            // adds nothing, and a user field already named CreationTime is kept as it is even if
            // its type differs.
            if (DataTableFields.All(a => a.Code != "CreationTime"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "创建时间",
                    Code = "CreationTime",
                    TableFieldType = TableFieldType.DateTime,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Disable,
                    IsSystemField = true
                    ,SortNo=-998
                });
            // SortNo runs from -999 for Id to -992 for DeletionTime, so ascending order puts the
            // system columns first in this fixed order, ahead of any field with a higher SortNo.
            if (DataTableFields.All(a => a.Code != "CreatorId"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "创建人",
                    Code = "CreatorId",
                    TableFieldType = TableFieldType.Guid,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Disable,
                    IsSystemField = true
                    ,SortNo=-997
                });
            // Timestamps use TableFieldType.DateTime and user references use TableFieldType.Guid;
            // these columns use ValueTakingType.Disable and set no DefaultValue.
            if (DataTableFields.All(a => a.Code != "LastModificationTime"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "最后修改时间",
                    Code = "LastModificationTime",
                    TableFieldType = TableFieldType.DateTime,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Disable,
                    IsSystemField = true
                    ,SortNo=-996
                });
            if (DataTableFields.All(a => a.Code != "LastModifierId"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "最后修改人",
                    Code = "LastModifierId",
                    TableFieldType = TableFieldType.Guid,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Disable,
                    IsSystemField = true
                    ,SortNo=-995
                });
            // IsDeleted is the only system column with ValueTakingType.Default and DefaultValue
            // "false"; CreateFieldOperation copies that value into the Add operation, while the
            // other columns carry none.
            if (DataTableFields.All(a => a.Code != "IsDeleted"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "是否已删除",
                    Code = "IsDeleted",
                    TableFieldType = TableFieldType.Bool,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Default,
                    DefaultValue = "false",
                    IsSystemField = true
                    ,SortNo=-994
                });
            if (DataTableFields.All(a => a.Code != "DeleterId"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "删除人",
                    Code = "DeleterId",
                    TableFieldType = TableFieldType.Guid,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Disable,
                    IsSystemField = true
                    ,SortNo=-993
                });
            // Every column here has IsSystemField set, so DataTableSchemaManager never drops it
            // and skips the property comparison when both the old and new versions are system
            // fields.
            if (DataTableFields.All(a => a.Code != "DeletionTime"))
                DataTableFields.Add(new DataTableField()
                {
                    Title = "删除时间",
                    Code = "DeletionTime",
                    TableFieldType = TableFieldType.DateTime,
                    IsUniqueValue = false,
                    ValueTakingType = ValueTakingType.Disable,
                    IsSystemField = true
                    ,SortNo=-992
                });
        }

    }
}
