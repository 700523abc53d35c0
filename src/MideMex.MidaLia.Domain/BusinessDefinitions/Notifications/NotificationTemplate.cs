/*
 * Defines a multi-tenant notification template with title, subtitle and content formulas, together
 * with extension methods that keep its enabled providers and its receiver in the entity's extra
 * properties. The Set methods store the objects under fixed keys. The Get methods read them back
 * through Read, which accepts either the original object or its JSON text after a database round
 * trip. When a key is absent, the Get methods fall back to an empty dictionary or a new
 * FullSysOperator.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.Notifications;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

/// <summary>
/// 通知引擎
/// </summary>
public class NotificationTemplate : AuditedAggregateRoot<Guid>, IMultiTenant
{//通知定义
    public required string Name { get; set; }
    public required string TitleFormula { get; set; }
    public string SubTitleFormula { get; set; }
    public required string ContentFormula { get; set; }
    /// <summary>
    /// Starts as an empty list so callers can add to it without a null check.
    /// </summary>
    public List<DefinitionParameter> Parameters { get; set; } = new List<DefinitionParameter>();
    public Guid? TenantId { get; set; }
}

/// <summary>
/// 扩展属性
/// </summary>
public static class NotificationTemplateExtensions
{
    /// <summary>
    /// The extra-property key for the map from provider type to on/off that the notification
    /// handler reads.
    /// </summary>
    public const string EnabledProviderPropertyName = "EnabledProvider";

    public static void SetEnabledProvider(this NotificationTemplate notificationConfig, Dictionary<NotificationProviderType, bool> enabledProviders)
    {
        notificationConfig.SetProperty(EnabledProviderPropertyName, enabledProviders);
    }

    public static Dictionary<NotificationProviderType, bool> GetEnabledProvider(this NotificationTemplate notificationConfig)
    {
        // A missing property gives an empty map, which leaves the notification handler with no
        // providers to send through.
        return Read<Dictionary<NotificationProviderType, bool>>(notificationConfig.GetProperty(EnabledProviderPropertyName)) ?? [];
    }

    /// <summary>
    /// The extra-property key under which the receiver definition is stored.
    /// </summary>
    const string ReceiverPropertyName = "Receiver";
    public static void SetReceiver(this NotificationTemplate notificationConfig, FullSysOperator fullSysOperator)
    {
        notificationConfig.SetProperty(ReceiverPropertyName, fullSysOperator);
    }

    public static FullSysOperator GetReceiver(this NotificationTemplate notificationConfig)
    {
        // A missing receiver gives a new FullSysOperator instead of null, so callers can read it
        // without checking.
        return Read<FullSysOperator>(notificationConfig.GetProperty(ReceiverPropertyName)) ?? new FullSysOperator();
    }

    // 从数据库读回的扩展属性是 JSON（JsonElement 或字符串），其 ToString() 即 JSON 文本
    private static T Read<T>(object value) where T : class =>
        value as T ?? (value == null ? null : JsonSerializer.Deserialize<T>(value.ToString()));
}
