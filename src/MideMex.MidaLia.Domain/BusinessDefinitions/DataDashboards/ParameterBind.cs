using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards
{
    /// <summary>
    /// 参数绑定
    /// </summary>
    public class ParameterBind : Entity<Guid>
    {
        /// <summary>
        /// 代码
        /// </summary>
        public required string Code { get; set; }
        /// <summary>
        /// 字段代码
        /// </summary>
        public required string FieldCode { get; set; }
    }
}
