/*
 * Groups the data control checks for one view control. The view is named by Id and Title, and its
 * DataConsistencyChecks collection holds the entries, each with its own SortNo.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemBase;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions
{
    /// <summary>
    /// 视图一致性检查
    /// </summary>
    public class ViewConsistencyCheck : Entity<Guid>, ISortEntity
    {
        public required Guid ViewControlId { get; set; }
        public required string ViewControlTitle { get; set; }
        public virtual ICollection<DataConsistencyCheck>? DataConsistencyChecks { get; set; }


        public required int SortNo { get; set; }

    }
}
