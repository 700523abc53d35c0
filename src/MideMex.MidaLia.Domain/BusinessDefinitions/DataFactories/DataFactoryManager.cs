/*
 * Keeps a database view and its DataTableDefinition metadata record in step with a DataFactory,
 * matching the two by Code. CreateOrUpdateView resolves the query from the factory's OutResult
 * node and derives the field list from that node's SelectFields, numbering each field by its
 * position. It then either creates the view and inserts new metadata, or modifies the view and
 * reconciles the existing metadata. The field reconciliation is full when the code set or any
 * field type changed, and limited to Title and SortNo otherwise. DeleteView and ViewExistsAsync
 * look only at the metadata record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class DataFactoryManager : DomainService
{
    private readonly IRepository<DataTableDefinition, Guid> _dataTableRepository;
    private readonly IDynamicDataRepository _dynamicDataRepository;
    private readonly ISchemaOperationFactory _schemaOperationFactory;

    public DataFactoryManager(IRepository<DataTableDefinition, Guid> dataTableRepository, IDynamicDataRepository dynamicDataRepository, ISchemaOperationFactory schemaOperationFactory)
    {
        _dataTableRepository = dataTableRepository;
        _dynamicDataRepository = dynamicDataRepository;
        _schemaOperationFactory = schemaOperationFactory;
    }

    
    public async Task CreateOrUpdateView(DataFactory dataFactory)
    {
        // First throws if the factory has no OutResult node. The resolved query is written back
        // onto dataFactory, so the passed entity is changed before any view operation runs.
        var outNode = dataFactory.DataNodes.First(a => a.DataNodeType == SystemDictionaries.DataFactories.DataNodeType.OutResult);
        dataFactory.DataFactoryQuery = new DataFactoryResolver(dataFactory, outNode.Id).Resolver();
        var view = await _dataTableRepository.FirstOrDefaultAsync(a => a.Code == dataFactory.Code);

        // 统一通过 outNode.SelectFields 构建字段 DTO
        var selectFields = outNode.SelectFields.Select(a => new DataTableField
        {
            Title = a.Title,
            Code = a.Code,
            TableFieldType = a.TableFieldType,
            SortNo = outNode.SelectFields.IndexOf(a)
        }).ToList();

        if (view == null)
        {
            // On a new view, IsDataView is set and DataModuleId fills both module ids. SortNo in
            // each field is its zero-based index in SelectFields, so the third field gets 2.
            view = new DataTableDefinition
            {
                Title = dataFactory.Title,
                Code = dataFactory.Code,
                IsDataView = true,
                IsBusinessTable = false,
                IsWorkFlowTable = false,
                DataTableModuleId = dataFactory.DataModuleId,
                DataTableFields = selectFields,
                SortNo = 0,
                IsImport = true,
                DataSourceId = dataFactory.DataSourceId,
                DataModuleId = dataFactory.DataModuleId
            };

            // 调用 ViewOperation 创建数据库视图
            await _schemaOperationFactory.ViewOperation(new ViewOperation()
            {
                Code = dataFactory.Code,
                DataQuery = dataFactory.DataFactoryQuery,
                SchemaOperationType = SystemDictionaries.BusinessFactories.SchemaOperationType.View
            }, dataFactory.DataSourceId);

            // The metadata is inserted only after the database view is created, so a failed
            // ViewOperation leaves no metadata record.
            await _dataTableRepository.InsertAsync(view);
        }
        else
        {
            await UpdateExistingView(view, dataFactory, selectFields);
        }
    }

    private async Task UpdateExistingView(DataTableDefinition view, DataFactory dataFactory, List<DataTableField> newSelectFields)
    {
        // These properties are refreshed on every update, whether or not the field structure
        // changed.
        view.Title = dataFactory.Title;
        view.DataSourceId = dataFactory.DataSourceId;
        view.DataModuleId = dataFactory.DataModuleId;
        view.DataTableModuleId = dataFactory.DataModuleId;

        // 检查结构变化：字段数量/编码/类型不同
        if (HasStructuralChanges(view.DataTableFields, newSelectFields))
        {
            // On a structural change the view is modified first and the fields are reconciled
            // after it. Any failure is logged and rethrown as a BusinessException carrying the
            // Code and the message, and UpdateAsync is then skipped.
            try
            {
                // 先修改视图
                await _schemaOperationFactory.ViewOperation(new ViewOperation()
                {
                    Code = view.Code,
                    DataQuery = dataFactory.DataFactoryQuery,
                    SchemaOperationType = SystemDictionaries.BusinessFactories.SchemaOperationType.ViewModify
                }, dataFactory.DataSourceId);

                // 按 Code 更新字段
                UpdateDataTableFieldsByCode(view, newSelectFields);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "更新视图失败 Code: {Code}", dataFactory.Code);
                throw new BusinessException("MidaLia:DataFactoryViewUpdateFailed")
                    .WithData("Code", dataFactory.Code)
                    .WithData("Reason", ex.Message);
            }
        }
        else
        {
            // 字段结构未变：视图仍按新查询修改（筛选、联接条件可能已变），字段仅更新元数据（SortNo、Title）
            await _schemaOperationFactory.ViewOperation(new ViewOperation()
            {
                Code = view.Code,
                DataQuery = dataFactory.DataFactoryQuery,
                SchemaOperationType = SystemDictionaries.BusinessFactories.SchemaOperationType.ViewModify
            }, dataFactory.DataSourceId);
            // When the structure is unchanged, the view is still modified because filters or joins
            // may differ. Errors from that call propagate unwrapped. Only Title and SortNo are
            // copied, since codes and types already match.
            UpdateFieldMetadata(view.DataTableFields, newSelectFields);
        }

        await _dataTableRepository.UpdateAsync(view);
    }

    private bool HasStructuralChanges(ICollection<DataTableField> existingFields, List<DataTableField> newFields)
    {
        // A count mismatch is decided before the dictionaries are built. ToDictionary throws if
        // either list holds duplicate codes.
        if (existingFields.Count != newFields.Count) return true;

        var existingDict = existingFields.ToDictionary(f => f.Code);
        var newDict = newFields.ToDictionary(f => f.Code);

        // 字段编码集合不同
        if (!existingDict.Keys.OrderBy(k => k).SequenceEqual(newDict.Keys.OrderBy(k => k)))
            return true;

        // 字段类型不同
        foreach (var code in existingDict.Keys)
        {
            // The key sets were just shown to be equal, so this lookup cannot miss.
            var existing = existingDict[code];
            var updated = newDict[code];
            if (existing.TableFieldType != updated.TableFieldType)
                return true;
        }

        return false;
    }

    private void UpdateDataTableFieldsByCode(DataTableDefinition view, List<DataTableField> newSelectFields)
    {
        // Fields whose code is absent from the new list are removed, matching fields get Title,
        // type and SortNo, and unmatched new fields are added as fresh copies.
        var existingDict = view.DataTableFields.ToDictionary(f => f.Code);
        var newFieldDict = newSelectFields.ToDictionary(f => f.Code);

        // 删除旧字段
        var toRemove = view.DataTableFields.Where(f => !newFieldDict.ContainsKey(f.Code)).ToList();
        foreach (var field in toRemove)
        {
            view.DataTableFields.Remove(field);
        }

        // 更新或添加字段
        foreach (var newField in newSelectFields)
        {
            if (existingDict.TryGetValue(newField.Code, out var existing))
            {
                existing.Title = newField.Title;
                existing.TableFieldType = newField.TableFieldType;
                existing.SortNo = newField.SortNo;
            }
            else
            {
                view.DataTableFields.Add(new DataTableField
                {
                    Title = newField.Title,
                    Code = newField.Code,
                    TableFieldType = newField.TableFieldType,
                    SortNo = newField.SortNo
                });
            }
        }
    }

    private void UpdateFieldMetadata(ICollection<DataTableField> existingFields, List<DataTableField> newSelectFields)
    {
        // New fields with no existing match are skipped; this path only runs when the code sets
        // are equal.
        var existingDict = existingFields.ToDictionary(f => f.Code);
        foreach (var newField in newSelectFields)
        {
            if (existingDict.TryGetValue(newField.Code, out var existing))
            {
                existing.Title = newField.Title;
                existing.SortNo = newField.SortNo;
            }
        }
    }

    /// <summary>
    /// 删除视图
    /// </summary>
    public async Task DeleteView(string code, Guid dataSourceId)
    {
        // Does nothing when no record has this code. Repository failures are logged and wrapped in
        // a BusinessException.
        var view = await _dataTableRepository.FirstOrDefaultAsync(a => a.Code == code);
        if (view != null)
        {
            try
            {
                // 只删除元数据表记录（DataTableDefinition）
                await _dataTableRepository.DeleteAsync(view);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "删除视图失败 Code: {Code}", code);
                throw new BusinessException("MidaLia:DataFactoryViewDeleteFailed")
                    .WithData("Code", code)
                    .WithData("Reason", ex.Message);
            }
        }
    }

    /// <summary>
    /// 检查视图是否存在（通过编码）
    /// </summary>
    public async Task<bool> ViewExistsAsync(string code)
    {
        // Existence is judged by the metadata record only, not by the database view itself.
        var view = await _dataTableRepository.FirstOrDefaultAsync(a => a.Code == code);
        return view != null;
    }
}
