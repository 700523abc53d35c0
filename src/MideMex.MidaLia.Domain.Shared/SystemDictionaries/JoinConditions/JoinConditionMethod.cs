/*
 * Where a condition takes its value from: a field, a value, parameter settings, a system parameter
 * or a filter condition. ProcessNodeCondition is described as none.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.JoinConditions;

/// <summary>
/// 条件取值方式
/// </summary>
[Description("条件取值方式")]
public enum JoinConditionMethod
{
    [Description("字段")]
    Field,

    [Description("值")]
    Value,

    [Description("参数配置")]
    ParameterConfiguration,

    [Description("系统参数")]
    SystemParameter,

    [Description("筛选条件")]
    FilterCondition,

    [Description("无")]
    ProcessNodeCondition
}
