using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances
{
    /// <summary>
    /// WorkFlowInstance
    /// 工作流程实例
    /// </summary>
    public class WorkFlowInstance : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        /// 标题 
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 工作流程名称
        /// </summary>
        public required string WorkFlowName { get; set; }

        /// <summary>
        /// 业务数据Id
        /// </summary>
		public required Guid BusinessDataId { get; set; }

        /// <summary>
        /// 业务页面Id
        /// </summary>
		public required Guid BusinessPageId { get; set; }

        /// <summary>
        /// 业务视图Id
        /// </summary>
		public required Guid BusinessViewId { get; set; }

        /// <summary>
        /// 工作流定义Id
        /// </summary>
		public required Guid WorkFlowDefinitionId { get; set; }

        /// <summary>
        /// 父流程Id 
        /// </summary>
		public Guid? ParentInstanceId { get; set; }

        /// <summary>
        /// 父工作流程节点任务id
        /// </summary>
		public Guid? ParentNodeTaskId { get; set; }

        /// <summary>
        /// 工作流程实例状态
        /// </summary>
		public WorkFlowInstanceStatus WorkFlowInstanceStatus { get; set; }

        /// <summary>
        /// 工作流程实例状态备份
        /// </summary>
		public WorkFlowInstanceStatus WorkFlowInstanceStatusBak { get; set; }

        /// <summary>
        /// 发起人
        /// </summary>
		public required Guid Initiator { get; set; }

        /// <summary>
        /// 发起人姓名
        /// </summary>
		public required string InitiatorName { get; set; }

        /// <summary>
        /// 发起时间
        /// </summary>
		public DateTime StartTime { get; set; }

        /// <summary>
        /// 当前办理人账号Id
        /// </summary>
		public required Guid Investigator { get; set; }

        /// <summary>
        /// 当前办理人姓名
        /// </summary>
		public required string InvestigatorName { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
		public DateTime? FinishTime { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        public Guid? TenantId { get; set; }
    }

}
