using System;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 筛选条件：带括号、按序号排列、以连接条件相连的一行条件公式
/// </summary>
public class FilterCondition
{
    /// <summary>
    /// 筛选来源ID（视图、字段等）
    /// </summary>
    public Guid FilterId { get; set; }

    /// <summary>
    /// 值（右侧）的取值方式
    /// </summary>
    public JoinConditionMethod JoinConditionMethod { get; set; }

    /// <summary>
    /// 键（左侧）的取值方式
    /// </summary>
    public JoinConditionMethod LeftConditionMethod { get; set; }

    /// <summary>
    /// 左括号
    /// </summary>
    public string? LeftBracket { get; set; }

    /// <summary>
    /// 键：&lt;视图&gt;.&lt;字段&gt; 占位或 SQL 文本
    /// </summary>
    public required string Key { get; set; }

    /// <summary>
    /// 判断方式
    /// </summary>
    public JudgmentMethod JudgmentMethod { get; set; }

    /// <summary>
    /// 值（CharacterEquals 时为已加引号的文本）
    /// </summary>
    public required string Value { get; set; }

    /// <summary>
    /// 右括号
    /// </summary>
    public string? RightBracket { get; set; }

    /// <summary>
    /// 值的字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// 与下一行的连接条件
    /// </summary>
    public LinkCondition LinkCondition { get; set; }

    /// <summary>
    /// 顺序号
    /// </summary>
    public int SortNo { get; set; }
}
