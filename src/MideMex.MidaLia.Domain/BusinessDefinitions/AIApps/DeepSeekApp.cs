/*
 * Per-tenant entity holding one API key string, set to a default value on creation.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.AIApps;

public class DeepSeekApp:Entity<Guid> ,IMultiTenant
{

    public Guid? TenantId { get ; set; }
    public string Key { get; set; } = "<DEEPSEEK_API_KEY>";
}
