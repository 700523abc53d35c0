/*
 * A workflow entity with no members beyond its inherited Guid key.
 */
using System;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

public class WorkFlowEvent: Volo.Abp.Domain.Entities.Entity<Guid>
{

}
