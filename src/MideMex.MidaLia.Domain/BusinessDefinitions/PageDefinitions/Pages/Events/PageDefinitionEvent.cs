/*
 * Carries a page change across the distributed event bus and, on receipt, rebuilds the physical
 * tables behind the page. The handler switches to the event's tenant and asks PageSchemaManager
 * for the table definitions the page implies. It applies any schema operation that CompareTables
 * returns, then inserts or merges each definition by Code. Last, it creates the page's system
 * authorization. All of this runs in one unit of work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Events
{
    /// <summary>
    /// 模型变换
    /// </summary>
    public class PageDefinitionEvent
    {
        /// <summary>
        /// The tenant the page belongs to. The handler switches to it before any lookup, and null
        /// means the host side.
        /// </summary>
        public Guid? TenantId { get; set; }
        public Guid? UserId { get; set; }
        public Guid PageId { get; set; }
    }

    public class PageDefinitionUpdatedEventHandler : IDistributedEventHandler<PageDefinitionEvent>, ITransientDependency
    {

        private readonly PageSchemaManager _pageSchemaManager;
        private readonly DataTableSchemaManager _tableSchemaManager;
        private readonly ICurrentTenant _currentTenant;
        private readonly ISchemaOperationFactory _schemaOperationFactory;
        private readonly IRepository<DataTableDefinition, Guid> _dataTableRepository;
        private readonly AuthorizationManager _authorizationManager;

        public PageDefinitionUpdatedEventHandler(PageSchemaManager pageSchemaManager,
            DataTableSchemaManager tableSchemaManager,
            ICurrentTenant currentTenant,
            ISchemaOperationFactory schemaOperationFactory,
            IRepository<DataTableDefinition, Guid> dataTableRepository,
            AuthorizationManager authorizationManager)
        {
            _pageSchemaManager = pageSchemaManager;
            _tableSchemaManager = tableSchemaManager;
            _currentTenant = currentTenant;
            _schemaOperationFactory = schemaOperationFactory;
            _dataTableRepository = dataTableRepository;
            _authorizationManager = authorizationManager;
        }

        /// <summary>
        /// 创建物理实例
        /// </summary>
        [UnitOfWork]
        public async Task HandleEventAsync(PageDefinitionEvent eventData)
        {
            // Repository queries and the authorization call all run under this tenant scope, which
            // ends when the using block closes.
            using (_currentTenant.Change(eventData.TenantId))
            {
                var dataTables = await _pageSchemaManager.AnalysisPageSchema(eventData.PageId);
                foreach (var dataTable in dataTables)
                {
                    // A null result skips the physical schema step. A non-null operation is run
                    // against the table's own data source before the definition is stored.
                    var tableOperation = await _tableSchemaManager.CompareTables(dataTable);
                    if (tableOperation != null)
                    {
                        await _schemaOperationFactory.TableOperation(tableOperation, dataTable.DataSourceId);
                    }

                    // Definitions are matched by Code, so a new Code inserts a fresh row and a
                    // known Code is merged into the stored one.
                    var oldTable = await _dataTableRepository.FirstOrDefaultAsync(a => a.Code == dataTable.Code);
                    if (oldTable == null)
                    {
                        await _dataTableRepository.InsertAsync(dataTable, true);
                    }
                    else
                    {
                        await UpdateDataTable(oldTable, dataTable);
                    }
                }
                await _authorizationManager.CreateSystemAuthorization(eventData.PageId);
            }
        }

        /// <summary>
        /// Merges a regenerated definition into the stored one in place. Stored fields missing from
        /// the new definition are removed unless they are system fields. Fields present in both get
        /// their settings copied, and new ones are appended. Example: stored A, B and system field
        /// S, with new A and C, gives A (updated), S and C.
        /// </summary>
        private async Task UpdateDataTable(DataTableDefinition oldTable, DataTableDefinition newTable)
        {
            oldTable.IsBusinessTable = newTable.IsBusinessTable;
            // ToList takes a snapshot of the fields to drop, so the collection is not changed
            // while it is being enumerated.
            foreach (var oldField in oldTable.DataTableFields.Where(a => !a.IsSystemField && newTable.DataTableFields.All(b => b.Code != a.Code)).ToList())
            {
                oldTable.DataTableFields.Remove(oldField);
            }
            foreach (var newField in newTable.DataTableFields)
            {
                if (oldTable.DataTableFields.Any(a => a.Code == newField.Code))
                {
                    var oldField = oldTable.DataTableFields.Where(a => a.Code == newField.Code).FirstOrDefault();
                    oldField!.IsUniqueValue = newField.IsUniqueValue;
                    oldField.ValueTakingType = newField.ValueTakingType;
                    oldField.DefaultValue = newField.DefaultValue;
                    oldField.FirstLength = newField.FirstLength;
                    oldField.SecondLength = newField.SecondLength;
                    oldField.TableFieldType = newField.TableFieldType;
                    oldField.SortNo = newField.SortNo;
                }
                else
                {
                    oldTable.DataTableFields.Add(newField);
                }
            }
            await _dataTableRepository.UpdateAsync(oldTable, true);
        }
    }
}
