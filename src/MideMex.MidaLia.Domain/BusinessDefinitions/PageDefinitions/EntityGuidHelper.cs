using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions;

/// <summary>
/// 为实体指定主键
/// </summary>
public static class EntityGuidHelper
{
    /// <summary>
    /// 设置实体的 Guid 主键
    /// </summary>
    public static void SetGuidForId(this Entity<Guid> entity, Guid id)
    {
        // EntityIdSetter is used because Entity<Guid>.Id cannot be assigned directly from outside
        // the entity.
        EntityIdSetter.Set(entity, id);
    }
}
