using System.ComponentModel.DataAnnotations.Schema;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
///  数据行连线条件
/// </summary>
public class DataJoinCondition
{
    /// <summary>
    /// 是否使用自定义条件(这块代码是写死的左表字段=右表字段)
    /// </summary>
    public bool IsCustomCondition { get; set; }

    /// <summary>
    /// 左表字段
    /// </summary>
    public string LeftField { get; set; }

    /// <summary>
    /// 右表字段
    /// </summary>
    public string RightField { get; set; }

    /// <summary>
    /// 定义公式
    /// </summary>
    public string Formula { get; set; }
}
