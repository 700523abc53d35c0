using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 表单字段类型
/// </summary>
[Description("表单字段类型")]
public enum ControlParameterType
{
}
