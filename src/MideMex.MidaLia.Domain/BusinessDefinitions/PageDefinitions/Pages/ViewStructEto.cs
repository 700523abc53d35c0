/*
 * Event transfer objects that describe a view for preview: a title and a list of fields. Each
 * field carries a display title and a full title, its own code, the code of the selected source
 * field, and its column type.
 */
using System;
using System.Collections.Generic;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// 视图结构数据，用于预览系统内容
    /// </summary> 
    public class ViewStructEto: EntityEto<Guid>
    {
        public string? ViewTitle { get; set; }
        public List<ViewFieldEto>? ViewFields { get; set; }
    }

    /// <summary>
    /// 查询字段
    /// </summary>
    public class ViewFieldEto:EntityEto<Guid>
    {
        public string? ViewFieldTitle { get; set; }
        public string? ViewFieldFullTitle { get; set; }
        public string ViewFieldCode { get; set; }
        public required string SelectFieldCode { get; set; }
        public TableFieldType TableFieldType { get; set; }

    }
}
