using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions.DataTransmissions;

/// <summary>
/// 映射方式
/// </summary>
[Description("映射方式")]
public enum MapType
{
}
