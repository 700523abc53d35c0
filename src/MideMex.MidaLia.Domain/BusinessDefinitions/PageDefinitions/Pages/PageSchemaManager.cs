/*
 * Builds the table definitions behind a page from its tree of view controls. AnalysisPageSchema
 * finds the root view and hands it to AnalysisSubViewSchema, which walks the tree depth-first.
 * Each view is turned into one table by AnalysisViewSchema, with fields taken from its top-level
 * data controls. The repositories are only queried, and the returned objects are not saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 分析页面生成的主表与从表架构
/// </summary>
public class PageSchemaManager : DomainService
{
    /// <summary>
    /// All three repositories are read-only, because the manager only queries and builds results in
    /// memory.
    /// </summary>
    private readonly IReadOnlyRepository<PageDefinition, Guid> _pageRepository;

    private readonly IReadOnlyRepository<ViewControl, Guid> _viewRepository;

    private readonly IReadOnlyRepository<DataControl, Guid> _dataRepository;

    public PageSchemaManager(
        IReadOnlyRepository<PageDefinition, Guid> pageRepository,
        IReadOnlyRepository<ViewControl, Guid> viewRepository,
        IReadOnlyRepository<DataControl, Guid> dataRepository
    )
    {
        _pageRepository = pageRepository;
        _viewRepository = viewRepository;
        _dataRepository = dataRepository;
    }

    /// <summary>
    /// 分析页面架构
    /// </summary>
    /// <param name="pageId"></param>
    /// <returns></returns>
    public async Task<List<DataTableDefinition>> AnalysisPageSchema(Guid pageId)
    {
        var page = await _pageRepository.GetAsync(pageId);
        // The root view is the one with no parent, and no ordering is applied to this query.
        var viewControl = await _viewRepository.FirstOrDefaultAsync(a => a.PageDefinitionId == pageId
                                                                         && a.ParentViewControlId == null);

        // A missing page already makes GetAsync throw, and a page without a root view fails here
        // with a business error.
        return await AnalysisSubViewSchema(viewControl ?? throw new BusinessException(message: "页面没有主视图！"), page.AppModuleId);
    }

    /// <summary>
    /// 第一个视图为主表，不会重新创建
    /// </summary>
    /// <param name="viewControl"></param>
    /// <param name="appModuleId"></param>
    /// <returns></returns>
    private async Task<List<DataTableDefinition>> AnalysisSubViewSchema(ViewControl viewControl, Guid appModuleId)
    {
        var dataTables = new List<DataTableDefinition>();

        // Each view's own table is added before its children's, so the root table always comes
        // first in the list.
        var dataTable = await AnalysisViewSchema(viewControl, appModuleId);
        dataTables.Add(dataTable);
        // 查找直接关联的子视图
        var viewControls = await _viewRepository.GetListAsync(a =>
            a.ParentViewControlId == viewControl.Id && !a.IsDataSharedView);
        foreach (var nextViewControl in viewControls)
        {
            dataTables.AddRange(await AnalysisSubViewSchema(nextViewControl, appModuleId));
        }

        return dataTables;
    }

    /// <summary>
    /// 分析页面架构
    /// </summary>
    /// <param name="viewControl"></param>
    /// <param name="appModuleId"></param>
    /// <returns></returns>
    private async Task<DataTableDefinition> AnalysisViewSchema(ViewControl viewControl, Guid appModuleId)
    {
        // IsWorkFlowTable and IsImport are always false here, and both DataTableModuleId and
        // DataModuleId take the view's DataModuleId.
        var dataTable = new DataTableDefinition
        {
            Title = viewControl.Title,
            Code = viewControl.DataTableCode,
            IsDataView = viewControl.IsDataView,
            IsBusinessTable = viewControl.IsBusinessEntity,
            IsWorkFlowTable = false,
            DataTableModuleId = viewControl.DataModuleId,
            DataTableFields = [],
            SortNo = viewControl.SortNo,
            IsImport = false,
            DataSourceId = viewControl.DataSourceId,
            DataModuleId = viewControl.DataModuleId,
            AppModuleId = appModuleId,
        };

        // This runs before the dynamic fields are added, so any field it creates is already
        // present when the code check below runs.
        if (dataTable.IsBusinessTable)
        {
            dataTable.InitBusinessFields();
        }

        EntityGuidHelper.SetGuidForId(dataTable, viewControl.DataTableDefinitionId);
        // Only top-level data controls become fields, and nested controls are skipped.
        var dataControls = await _dataRepository.GetListAsync(a => a.ViewControlId == viewControl.Id
                                                                   && a.ParentDataControlId == null);

        //需要创建的动态字段
        foreach (var dataControl in dataControls)
        {
            // Duplicates are matched by code, and the first control seen keeps its place. For
            // example, two controls both coded "Qty" produce one field, taken from whichever
            // control the repository returns first.
            if (dataTable.DataTableFields.All(a => a.Code != dataControl.DataFieldCode))
            {
                var field = new DataTableField
                {
                    Title = dataControl.Title,
                    Code = dataControl.DataFieldCode,
                    TableFieldType = dataControl.TableFieldType,
                    IsUniqueValue = dataControl.IsUniqueValue,
                    ValueTakingType = dataControl.ValueTakingType,
                    DefaultValue = dataControl.DefaultValue,
                    Describe = dataControl.Describe,
                    FirstLength = dataControl.FirstLength,
                    SecondLength = dataControl.SecondLength,
                    IsSystemField = false,
                    SortNo = dataControl.SortNo
                };

                EntityGuidHelper.SetGuidForId(field, dataControl.DataFieldId);
                dataTable.DataTableFields.Add(field);
            }
        }

        // This is the same condition as before, since IsBusinessTable was copied from
        // IsBusinessEntity, and it is applied again after the dynamic fields are in.
        if (viewControl.IsBusinessEntity)
        {
            dataTable.InitBusinessFields();
        }

        return dataTable;
    }
}
