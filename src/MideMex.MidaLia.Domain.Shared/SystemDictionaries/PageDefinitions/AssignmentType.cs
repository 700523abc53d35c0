using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 赋值类型
/// </summary>
[Description("赋值类型")]
public enum AssignmentType
{
}
