using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.DataInteractionCenters;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

/// <summary>
/// 内部接口
/// </summary>
public class InternalApi : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// 接口标题
    /// </summary>
    public required string Title { get; set; }
    /// <summary>
    /// 内部接口类型
    /// </summary>
    public InternalApiType InternalApiType { get; set; }
    /// <summary>
    /// 接口系统标识
    /// </summary>
    public Guid InternalSystemId { get; set; }
    /// <summary>
    /// 页面标识编辑页面标识
    /// </summary>
    public Guid BindPageId { get; set; }
    /// <summary>
    /// 按钮绑定
    /// </summary>
    public Guid? BindButton { get; set; }
    /// <summary>
    /// 请求路径
    /// </summary>
    public required string Url { get; set; }
    /// <summary>
    /// 接口标识
    /// </summary>
    public required string Identification { get; set; }
    /// <summary>
    /// 请求结构
    /// </summary>
    public required string RequestStructure { get; set; }
    /// <summary>
    /// 描述
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块学说
    /// </summary>
    public Guid? AppModuleId { get; set; }
}
