/*
 * Describes one comparison in a workflow link's condition list and turns an ordered list of them
 * into a SQL CASE expression that yields 1 or 0. GetFormula walks the conditions by SortNo. It
 * writes each one as bracket, field, the operator from GetJudgmentMethod and a numbered parameter
 * placeholder. It also appends the converted value to the caller's list, so placeholder @pN always
 * matches values[N].
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
/// 工作流条件
/// </summary>
public class WorkFlowCondition: Volo.Abp.Domain.Entities.Entity<Guid>
{
    /// <summary>
    /// 左括号
    /// </summary>
    public string? LeftBracket { get; set; }

    /// <summary>
    /// 数据源类型
    /// </summary>
    public WorkFlowDataSource WorkFlowDataSource { get; set; }

    /// <summary>
    /// 标识 所比对的字段
    /// </summary>
    public required string Key { get; set; }

    /// <summary>
    /// 判断方式
    /// </summary>
    public JudgmentMethod JudgmentMethod { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    public required string Value { get; set; }

    /// <summary>
    /// 右括号
    /// </summary>
    public string? RightBracket { get; set; }

    /// <summary>
    /// 联系条件
    /// </summary>
    public LinkCondition LinkCondition { get; set; }

    /// <summary>
    /// 序号
    /// </summary>
    public int SortNo { get; set; }


    /// <summary>
    /// 获取公式
    /// </summary>
    /// <param name="conditions"></param>
    /// <param name="values">条件值，按公式中参数 @p0、@p1… 的顺序加入</param>
    /// <returns></returns>
    public static string GetFormula(List<WorkFlowCondition> conditions, List<object?> values)
    {
        var str = string.Empty;
        // OrderBy is stable, so conditions that share a SortNo keep their list order.
        var sortedConditions = conditions.OrderBy(a => a.SortNo).ToList();
        sortedConditions.ForEach(a =>
        {
            
            // The placeholder number comes from values.Count before the add below, so numbering
            // continues after any values the caller already put in. Example: with two values
            // already in the list, two conditions produce @p2 and then @p3.
            str += $"{a.LeftBracket} {a.Key} {a.GetJudgmentMethod()} @p{values.Count} {a.RightBracket}";
            values.Add(DynamicValueConverter.To(a.Value, DynamicValueConverter.ClrType(a.TableFieldType)));
            // Only the last condition gets no link word. An empty list yields a CASE WHEN with no
            // condition between WHEN and THEN, and adds no values.
            if (sortedConditions.IndexOf(a) != sortedConditions.Count - 1) //最后一个后面不拼接逻辑词
            {
                str += a.LinkCondition.ToString(); //And 或 Or
            }
        });

        return "CASE WHEN " + str + " THEN 1 ELSE 0 END";
    }

    /// <summary>
    /// 获取判断方式
    /// </summary>
    /// <returns></returns>
    public string GetJudgmentMethod()
    {
        switch (JudgmentMethod)
        {
            case JudgmentMethod.Equal:
                return "=";

            case JudgmentMethod.NotEqualTo:
                return "!=";

            case JudgmentMethod.GreaterThan:
                return ">";

            case JudgmentMethod.LessThan:
                return "<";

            case JudgmentMethod.GreaterThanOrEqual:
                return ">=";

            case JudgmentMethod.LessThanOrEqual:
                return "<=";

            case JudgmentMethod.Like:
                return "Like";

            case JudgmentMethod.NotLike:
                return "NOT LIKE";
            // Any judgment method not listed above falls back to equality.
            default:
                return "=";
        }


    }


}
