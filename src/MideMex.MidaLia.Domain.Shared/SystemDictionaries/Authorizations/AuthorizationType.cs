/*
 * What a grant covers: a page, an advanced permission or a workflow definition.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.Authorizations;

/// <summary>
/// 授权类型
/// </summary>
[Description("授权类型")]
public enum AuthorizationType
{
    [Description("页面")]
    Page,

    [Description("高级")]
    Advance,

    [Description("流程定义")]
    WorkFlowDefinition
}
