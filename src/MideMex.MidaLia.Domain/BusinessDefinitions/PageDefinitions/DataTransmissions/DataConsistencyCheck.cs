/*
 * One sortable entry that names a data control by Id, Code and Title for a ViewConsistencyCheck to
 * list; all four values must be set when it is created.
 */
using System;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemBase;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions
{
    /// <summary>
    /// 数据一致性检查
    /// </summary>
    public class DataConsistencyCheck : Entity<Guid>, ISortEntity
    {
        public required Guid DataControlId { get; set; }
        public required string DataControlCode { get; set; }
        public required string DataControlTitle { get; set; }
        public required int SortNo { get; set; }
    }
}
