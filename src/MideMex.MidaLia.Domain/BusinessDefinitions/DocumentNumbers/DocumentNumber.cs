using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.SystemDictionaries.DocumentNumbers;

namespace MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;

/// <summary>
/// 单据编号规则
/// </summary>
public class DocumentNumber : FullAuditedEntity<Guid>, IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 编号规则的名称
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 前缀
    /// </summary>
    public string Prefix { get; set; }

    /// <summary>
    /// 循环方式
    /// </summary>
    public CirculationType CirculationType { get; set; }

    /// <summary>
    /// 序号长度
    /// </summary>
    public int SerialNumberLength { get; set; }

    /// <summary>
    /// 后缀
    /// </summary>
    public string Suffix { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// 配置的当前日期格式
    /// </summary>
    public string CurrentDate { get; set; }

    /// <summary>
    /// 当前序列号
    /// </summary>
    public int CurrentNumber { get; set; }

    /// <summary>
    /// 租户Id
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 应用模块Id
    /// </summary>
    public Guid AppModuleId { get; set; }
}

/// <summary>
/// 编号种子值
/// </summary>
public class NumberUpdateResult
{
    /// <summary>
    /// Declared long, wider than the int DocumentNumber.CurrentNumber, so writing it back to that
    /// property needs an explicit narrowing cast.
    /// </summary>
    public long CurrentNumber { get; set; }
    /// <summary>
    /// Paired with CurrentNumber so a caller gets the sequence value together with the date string,
    /// mirroring DocumentNumber.CurrentDate.
    /// </summary>
    public string CurrentDate { get; set; }
}
