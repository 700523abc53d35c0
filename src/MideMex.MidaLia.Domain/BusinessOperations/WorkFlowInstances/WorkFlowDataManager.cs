/*
 * Builds a display title for one business record of a workflow. It reuses the query bound to the
 * top-level view of the workflow's page and filters it to that record. It then adds the workflow's
 * title formula as an extra selected column named Title. The query runs through the dynamic data
 * repository against the view's own data source.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

public class WorkFlowDataManager : DomainService
{
    private readonly IDynamicDataRepository _dynamicRepository;
    private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
    private readonly DynamicDataTool _dynamicDataTool;


    public WorkFlowDataManager(IDynamicDataRepository dynamicRepository,
            IReadOnlyRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository,
            IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
            DynamicDataTool dynamicDataTool)
    {
        _dynamicRepository = dynamicRepository;
        _viewControlRepository = viewControlRepository;
        _dynamicDataTool = dynamicDataTool;

    }

    /// <summary>
    /// 取得业务实例标题
    /// </summary>
    /// <param name="workFlow"></param>
    /// <param name="businessId"></param>
    /// <returns></returns>
    public async Task<string> GetInstanceTitle(WorkFlowDefinition workFlow, Guid businessId)
    {
        // Picks the page's root view (no parent view) that is not a participant view. The page
        // must have one: with none, view is null and reading view!.Id throws
        // NullReferenceException.
        var view = await _viewControlRepository.FirstOrDefaultAsync(a => a.PageDefinitionId == workFlow.PageDefinitionId && a.ParentViewControlId == null && a.IsParticipantView == false);
        var query = await _dynamicDataTool.BindViewQuery(view!.Id);
        // Restricts rows to the one whose Id column equals businessId, with the view's Code used
        // as the table alias.
        query.WhereConditions.Add(new BinaryExpression { Left = new ColumnExpression { TableAlias = view.Code, ColumnName = "Id" }, Operator = SystemDictionaries.WorkFlows.JudgmentMethod.Equal, Right = new ValueExpression(businessId, TableFieldType.Guid) });
        //增加标题
        query.SelectItems.Add(new SelectItem
        {
            Expression = new FormulaExpression() { Formula = workFlow.TitleFormula },
            TableFieldType = SystemDictionaries.DataSourceDefinitions.TableFieldType.Formula,
            Alias = "Title"
        });

        // The query runs against the view's data source rather than a fixed one, and a single
        // value is read back.
        var title = await _dynamicRepository.GetObjectAsync(query, view.DataSourceId);
        // A null result gives an empty title instead of null.
        return title?.ToString() ?? string.Empty;
    }
}
