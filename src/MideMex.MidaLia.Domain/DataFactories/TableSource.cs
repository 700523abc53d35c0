using System.Collections.Generic;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 查询来源：表（Name）或子查询（SubQuery），以 Alias 引用
/// </summary>
public class TableSource
{
    /// <summary>
    /// 表名
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// 别名
    /// </summary>
    public string Alias { get; set; } = null!;

    /// <summary>
    /// 子查询（有值时以子查询代替表）
    /// </summary>
    public DataQuery? SubQuery { get; set; }

    /// <summary>
    /// 占位映射：&lt;视图&gt;.&lt;字段&gt; → 别名.列名，供公式中的占位替换
    /// </summary>
    public Dictionary<string, string> FieldMaps { get; set; } = new();

    /// <summary>
    /// 深拷贝
    /// </summary>
    public TableSource Clone()
    {
        // SubQuery and FieldMaps are copied rather than shared, so changes to the clone's
        // placeholders or sub-query leave this source unchanged.
        return new TableSource
        {
            Name = Name,
            Alias = Alias,
            SubQuery = SubQuery?.Clone(),
            FieldMaps = new Dictionary<string, string>(FieldMaps)
        };
    }
}
