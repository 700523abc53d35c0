/*
 * Turns a table definition into a TableOperation by comparing it with the stored definition that
 * has the same Code. CompareTables loads the stored version, DetermineTableOperationType
 * classifies the pair, and the result is a full create listing every field as Add, a bare removal
 * carrying only the table code, or an alteration built field by field. An alteration lists field
 * adds first, then changed fields, then drops of non-system fields missing from the new
 * definition, and comes back null when nothing differs. The class only builds these descriptions;
 * the repository is only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.BusinessFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// 表数据库管理器
/// </summary>
public class DataTableSchemaManager : DomainService
{
    /// <summary>
    /// 仓储
    /// </summary>
    private readonly IRepository<DataTableDefinition, Guid> _dataTableRepository;


    /// <summary>
    /// 构造函数 
    /// </summary>
    /// <param name="dataTableRepository">数据表仓储</param>
    public DataTableSchemaManager(IRepository<DataTableDefinition, Guid> dataTableRepository)
    {
        _dataTableRepository = dataTableRepository;
    }
    /// <summary>
    /// 比较两个表结构，生成表相关的操作（修改表中字段使用表定义比较器,此处仅作为表创建、删除、修改具体方法的汇总）
    /// </summary>
    /// <param name="newTable">新表定义</param>
    /// <returns>表操作定义</returns>
    public async Task<TableOperation?> CompareTables(DataTableDefinition newTable)
    {
        // The stored version is found by Code alone, so renaming a table's code makes the lookup
        // miss and yields Add rather than Alter. The comparison only means something while the
        // repository still holds the previous definition for this code.
        var oldTable = await _dataTableRepository.FirstOrDefaultAsync(a => a.Code == newTable.Code);
        SchemaOperationType operationType = DetermineTableOperationType(oldTable, newTable);
        // newTable.Code is read above, so newTable is non-null here and only Add or Alter can come
        // out of this method. Alter passes oldTable with the null-forgiving operator because that
        // case means it was found, and None falls through to null.
        var alterTable = 
        //表创建或删除操作：
        operationType == SchemaOperationType.Add || operationType == SchemaOperationType.Remove
            ? CreateTableOperation(operationType, oldTable, newTable)
            //表修改操作
            : operationType == SchemaOperationType.Alter
            ? CompareTableAlteration(oldTable!, newTable) : null;
        return alterTable;
    }

    /// <summary>
    /// 确定表操作类型
    /// </summary>
    /// <param name="oldTable">原始表</param>
    /// <param name="newTable">新表</param>
    /// <returns>表操作类型</returns>
    private SchemaOperationType DetermineTableOperationType(DataTableDefinition? oldTable, DataTableDefinition? newTable)
    {
        if (oldTable is null && newTable is not null)
            return SchemaOperationType.Add;
        if (oldTable is not null && newTable is null)
            return SchemaOperationType.Remove;
        if (oldTable is not null && newTable is not null)
            return SchemaOperationType.Alter;
        return SchemaOperationType.None;
    }

    /// <summary>
    /// 创建新表操作：创建表结构
    /// </summary>
    /// <param name="operationType">表操作类型</param>
    /// <param name="oldTable">原始表（旧版）</param>
    /// <param name="newTable">新表（新版）</param>
    /// <returns>表操作</returns>
    private TableOperation? CreateTableOperation(SchemaOperationType operationType, DataTableDefinition? oldTable, DataTableDefinition? newTable)
    {
        // 确定使用哪个表定义（新增用newTable，删除用oldTable）
        var existingTable = operationType == SchemaOperationType.Add ? newTable : oldTable;
        // Guards against a missing table for the chosen operation type, a case the type check
        // normally rules out.
        if (existingTable == null) return null;

        var tableOperation = new TableOperation
        {
            Code = existingTable.Code,
            SchemaOperationType = operationType,
            FieldOperations = new List<FieldOperation>()
        };
        // Removal carries only the table code and an empty field list; only creation lists fields,
        // each as Add, system columns included.
        if (operationType == SchemaOperationType.Add)
        {
            AddAllFieldsAsCreate(tableOperation, newTable!.DataTableFields);
        }
        return tableOperation;
    }

    /// <summary>
    /// 比较两个表结构，生成修改操作
    /// </summary>
    /// <param name="oldTable">原始表</param>
    /// <param name="newTable">新表</param>
    /// <returns>表操作定义</returns>
    private TableOperation? CompareTableAlteration(DataTableDefinition oldTable, DataTableDefinition newTable)
    {
        var tableOperation = new TableOperation
        {
            Code = newTable.Code,
            SchemaOperationType = SchemaOperationType.Alter,
            FieldOperations = new List<FieldOperation>()
        };
        // 比较字段
        CompareFields(tableOperation, oldTable.DataTableFields, newTable.DataTableFields);
        //判断表中是否有字段需要变更：没有的话，将返回NULL
        if (tableOperation.FieldOperations.Count == 0)
            return null;
        //所有执行操作（修改）
        return tableOperation;
    }

    /// <summary>
    /// 字段比较（原始表与新表）（从新表中循环原始表查看是否存在，存在的话则根据是否有任意一种属性变更，判断是否重新生成；新表中已没有的非系统字段删除）
    /// </summary>
    /// <param name="tableOperation">"表操作定义"</param>
    /// <param name="oldFields">原始表字段</param>
    /// <param name="newFields">新表字段</param>
    private void CompareFields(TableOperation tableOperation, ICollection<DataTableField> oldFields, ICollection<DataTableField> newFields)
    {
        // Null field collections count as empty, so a stored table with no fields gives an Add for
        // every new field, and an empty new list drops every non-system old field.
        if (oldFields == null) oldFields = new List<DataTableField>();
        if (newFields == null) newFields = new List<DataTableField>();
        // Codes must be unique within each list because ToDictionary throws on a duplicate key.
        // Keys use the default ordinal comparison, so renaming "Amount" to "amount" gives one Add
        // and one Remove instead of an Alter.
        var oldFieldDict = oldFields.ToDictionary(f => f.Code);
        var newFieldDict = newFields.ToDictionary(f => f.Code);

        // 字段创建
        foreach (var newField in newFields)
        {
            if (!oldFieldDict.ContainsKey(newField.Code))
            {
                tableOperation.FieldOperations.Add(CreateFieldOperation(SchemaOperationType.Add, newField));
            }
        }
        // 字段修改
        foreach (var newField in newFields)
        {
            // A second pass over the same list keeps every Add ahead of every Alter in
            // FieldOperations; drops are appended last.
            if (oldFieldDict.TryGetValue(newField.Code, out var oldField))
            {
                var fieldOperation = CompareFieldProperties(oldField, newField);
                //比较字段属性，只要最少一个属性有不同。将创建这个字段属性
                if (fieldOperation is not null)
                {
                    tableOperation.FieldOperations.Add(fieldOperation);
                }
            }
        }
        // 字段删除（系统字段不删除）
        AddAllFieldsAsDrop(tableOperation, oldFields.Where(f => !newFieldDict.ContainsKey(f.Code)).ToList());
    }

    /// <summary>
    /// 字段属性比较
    /// </summary>
    /// <param name="oldField">原始字段</param>
    /// <param name="newField">新增字段</param>
    /// <returns>字段操作定义</returns>
    private FieldOperation? CompareFieldProperties(DataTableField oldField, DataTableField newField)
    {
        // 系统默认字段不做修改
        if (oldField.IsSystemField == true && newField.IsSystemField == true)
            return null;
        // A field counts as changed when any of these eight properties differ. Null and empty
        // DefaultValue compare as equal, and Title and Describe are not compared, so renaming a
        // field's title yields no operation. A SortNo change alone, say from 3 to 4, still yields
        // an Alter even though FieldOperation carries no SortNo.
        bool hasChanges = oldField.TableFieldType != newField.TableFieldType
                          || oldField.IsUniqueValue != newField.IsUniqueValue
                          || oldField.ValueTakingType != newField.ValueTakingType
                           || (oldField.DefaultValue ?? "") != (newField.DefaultValue ?? "") 
                           || oldField.FirstLength != newField.FirstLength 
                           || oldField.SecondLength != newField.SecondLength 
                           || oldField.SortNo != newField.SortNo
                           || oldField.IsSystemField != newField.IsSystemField;
        if (!hasChanges)
            return null;

        // The Alter carries the full new definition, not just the properties that changed.
        return CreateFieldOperation(SchemaOperationType.Alter, newField);
    }

    /// <summary>
    /// 创建字段操作
    /// </summary>
    /// <param name="operationType">字段操作类型</param>
    /// <param name="field">字段定义</param>
    /// <returns>字段操作</returns>
    private static FieldOperation CreateFieldOperation(SchemaOperationType operationType, DataTableField field)
    {
        // Only a field whose code is exactly "Id" becomes non-nullable. FirstLength and
        // SecondLength map to Length and ScaleLength, so a decimal defined as 18 and 2 yields
        // Length 18 and ScaleLength 2.
        var fieldOperation = new FieldOperation
        {
            Code = field.Code,
            SchemaOperationType = operationType,        
            TableFieldType = field.TableFieldType,
            IsNullable = field.Code != "Id", // 仅主键不可为空：其他系统字段在插入时未必赋值
            Length = field.FirstLength,
            ScaleLength = field.SecondLength,
            DefaultValue = field.DefaultValue
        };
        return fieldOperation;
    }

  

    /// <summary>
    /// 添加所有字段作为创建操作
    /// </summary>
    /// <param name="tableOperation"></param>
    /// <param name="fields"></param>
    private void AddAllFieldsAsCreate(TableOperation tableOperation, ICollection<DataTableField> fields)
    {
        if (fields == null || !fields.Any())
            return;

        foreach (var field in fields)
        {
            tableOperation.FieldOperations.Add(CreateFieldOperation(SchemaOperationType.Add, field));
        }
    }
    /// <summary>
    /// 添加所有字段作为删除操作
    /// </summary>
    /// <param name="tableOperation"></param>
    /// <param name="fields"></param>
    private void AddAllFieldsAsDrop(TableOperation tableOperation, ICollection<DataTableField> fields)
    {
        if (fields == null || !fields.Any())
            return;

        foreach (var field in fields)
        {
            //系统字段不能删除
            if (!field.IsSystemField)
            {
                // System fields are skipped, so an audit column such as CreationTime that
                // disappears from the new definition stays in the table.
                tableOperation.FieldOperations.Add(CreateFieldOperation(SchemaOperationType.Remove, field));
            }
        }
    }
}
