/*
 * Activation modes: Forward, or Echeloned, meaning level by level.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

/// <summary>
/// 激活方式
/// </summary>
[Description("激活方式")]
public enum ActivationType
{
    [Description("前进")]
    Forward,

    [Description("逐级")]
    Echeloned
}
