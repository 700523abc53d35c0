using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 控制对象类型
/// </summary>
[Description("控制对象类型")]
public enum ControlObjectType
{
}
