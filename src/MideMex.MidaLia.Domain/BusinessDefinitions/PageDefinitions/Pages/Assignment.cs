using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// 赋值属性
    /// </summary>
    public class Assignment : Entity<Guid>
    {
        /// <summary>
        /// 关联的数据控件id
        /// </summary>
        public Guid DataControlId { get; set; }
        /// <summary>
        /// 关联的数据控件标题
        /// </summary>
        public required string DataControlName { get; set; }
        /// <summary>
        /// 关联的数据控件code
        /// </summary>
        public required string DataControlCode { get; set; }

        /// <summary>
        /// 赋值的公式
        /// </summary>
        public string? AssignmentFormula { get; set; }
        /// <summary>
        ///  顺序号
        /// </summary>
        public required int SortNo { get; set; }

    }
}
