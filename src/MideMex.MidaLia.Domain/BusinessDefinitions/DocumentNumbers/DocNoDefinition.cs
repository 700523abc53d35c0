using System;
using Volo.Abp.Domain.Entities.Auditing;

namespace MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;

/// <summary>
/// 单据编号规则聚合根（管理主体）
/// </summary>
public class DocNoDefinition : FullAuditedAggregateRoot<Guid>
{
  
}
