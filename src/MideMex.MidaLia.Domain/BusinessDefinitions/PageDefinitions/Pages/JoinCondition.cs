/*
 * Describes one condition row of a filter expression and turns an ordered list of such rows into a
 * single text formula. GetFormula sorts the rows by SortNo and writes each one as opening bracket,
 * key, operator, value and closing bracket. It joins rows with the name of each row's
 * LinkCondition. The operator text comes from the GetJudgmentMethod extension, which maps each
 * JudgmentMethod to a symbol or keyword.
 */
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// 表达式
    /// </summary>
    public class JoinCondition : Entity<Guid>
    {

        /// <summary>
        /// 关联条件类型
        /// </summary>
        public JoinConditionType JoinConditionType { get; set; }

        /// <summary>
        /// FId
        /// </summary>
        public Guid JoinConditionId { get; set; }

        /// <summary>
        /// 条件方式      <see cref="JoinConditionMethod"/>
        /// </summary>
        public JoinConditionMethod JoinConditionMethod { get; set; }

        /// <summary>
        /// 字段 数据类型       <see cref="TableFieldType"/>
        /// </summary>
        public TableFieldType TableFieldType { get; set; }

        /// <summary>
        /// 左括号
        /// </summary>
        public string LeftBracket { get; set; }

        /// <summary>
        /// 键
        /// </summary>
        public string? Key { get; set; }

        /// <summary>
        /// 判断方式
        /// </summary>
        public JudgmentMethod JudgmentMethod { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// 右括号
        /// </summary>
        public string RightBracket { get; set; }

        /// <summary>
        /// 链接条件 (与或非)
        /// </summary>
        public LinkCondition LinkCondition { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 生成公式
        /// </summary>
        public static string GetFormula(List<JoinCondition> conditions)
        {
            var result = string.Empty;
            // OrderBy is stable, so rows that share a SortNo keep their input order. An empty list
            // yields an empty string, and a null list throws from OrderBy.
            var orderedConditions = conditions.OrderBy(a => a.SortNo).ToList();
            foreach (var condition in orderedConditions)
            {
                // A null Key or Value interpolates as nothing and leaves only the spaces. For
                // example "(", Age, Equal, 18, ")" gives "( Age = 18 )".
                result +=
                    $"{condition.LeftBracket} {condition.Key} {JudgmentMethodExtensions.GetJudgmentMethod(condition.JudgmentMethod)} {condition.Value} {condition.RightBracket}";
                // The last row's LinkCondition is never written, so its value does not matter. The
                // link name is appended right after the closing bracket with no space before it.
                if (orderedConditions.IndexOf(condition) != orderedConditions.Count - 1)
                {
                    result += condition.LinkCondition.ToString();
                }
            }

            return result;
        }
    }

    /// <summary>
    /// 表达式
    /// </summary>
    public static class JudgmentMethodExtensions
    {
        public static string GetJudgmentMethod(this JudgmentMethod judgmentMethod)
        {
            switch (judgmentMethod)
            {
                case JudgmentMethod.Equal: return "=";
                case JudgmentMethod.NotEqualTo: return "!=";
                case JudgmentMethod.GreaterThan: return ">";
                case JudgmentMethod.LessThan: return "<";
                case JudgmentMethod.GreaterThanOrEqual: return ">=";
                case JudgmentMethod.LessThanOrEqual: return "<=";
                case JudgmentMethod.Like: return "Like";
                case JudgmentMethod.NotLike: return "NOT LIKE";
                // Any JudgmentMethod not listed above falls back to "=" instead of failing.
                default: return "=";
            }
        }
    }
}
