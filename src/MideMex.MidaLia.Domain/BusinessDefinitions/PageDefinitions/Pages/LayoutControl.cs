/*
 * Stores a titled, coded layout control with a sort number and a page definition id, plus a
 * free-form extra-property dictionary.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// ExtraProperties starts empty for each instance and has no setter, so callers add entries to
    /// it and never replace the dictionary.
    /// </summary>
    public class LayoutControl : Entity<Guid>, IHasExtraProperties
    {
        /// <summary>
        /// 标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        ///编码
        /// </summary>
        public required string Code { get; set; }

        public Guid PageDefinitionId { get; set; }
     
        /// <summary>
        /// 页面级扩展
        /// </summary>
        public ExtraPropertyDictionary ExtraProperties { get; } = new ExtraPropertyDictionary();
    }
}
