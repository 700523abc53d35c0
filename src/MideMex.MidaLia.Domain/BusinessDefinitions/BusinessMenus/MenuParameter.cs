using System;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus
{
    /// <summary>
    /// 菜单参数
    /// </summary>
    public class MenuParameter : Entity<Guid>
    {
        /// <summary>
        /// 参数标题
        /// </summary>
        public required string ParameterTitle { get; set; }

        /// <summary>
        /// 参数名称
        /// </summary>
        public required string ParameterName { get; set; }

        /// <summary>
        /// 参数类型
        /// </summary>
        public MenuParameterType MenuParameterType { get; set; }

        /// <summary>
        /// 固定值
        /// </summary>
        public string? ParameterValue { get; set; }   
    }

}
