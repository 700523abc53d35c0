using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// Parameter entry for a button procedure. The required SortNo must be set in every object
    /// initializer.
    /// </summary>
    public class ButtonProcedureParameter : Entity<Guid>
    {
        /// <summary>
        /// 参数id
        /// </summary>
        public Guid ParameterId { get; set; }

        /// <summary>
        /// 参数名称
        /// </summary>
        public string? ParameterName { get; set; }

        /// <summary>
        /// 参数字段
        /// </summary>
        public string? ParameterField { get; set; }

        /// <summary>
        /// 按钮参数类型
        /// </summary>
        public ButtonParameterType ButtonParameterType { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        public required int SortNo { get; set; }
    }
}
