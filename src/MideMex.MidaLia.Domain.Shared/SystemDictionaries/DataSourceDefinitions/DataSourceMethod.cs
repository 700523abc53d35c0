using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

/// <summary>
/// 字段数据来源方式
/// </summary>
[Description("字段数据来源方式")]
public enum DataSourceMethod
{
}
