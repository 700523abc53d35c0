using System;
using System.Collections.Generic;

namespace MideMex.MidaLia.BusinessOperations.Authentications;

/// <summary>
/// 用户授权缓存对象
/// </summary>
[Serializable]
public class UserAuthCacheItem
{
    /// <summary>
    /// 用户Id
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// 部门Id集合
    /// </summary>
    public List<Guid> DepartmentIds { get; set; } = new List<Guid>();

    /// <summary>
    /// 角色Id集合
    /// </summary>
    public List<Guid> RoleIds { get; set; } = new List<Guid>();
}

/// <summary>
/// 部门树缓存项
/// </summary>
[Serializable]
public class DepartmentTreeCacheItem
{
    /// <summary>
    /// 部门Id
    /// </summary>
    public Guid DepartmentId { get; set; }

    /// <summary>
    /// 子部门Id集合
    /// </summary>
    public List<Guid> ChildDepartmentIds { get; set; } = new List<Guid>();
}
