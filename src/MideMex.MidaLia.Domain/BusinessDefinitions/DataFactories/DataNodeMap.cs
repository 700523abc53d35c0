/*
 * Directed edge: SQL generation builds FromNode's query before ToNode's and feeds it in as input.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class DataNodeMap : Entity<Guid>
{
    public  string Title { get; set; }
    public Guid FromNode { get; set; }
    public Guid ToNode { get; set; }
}
