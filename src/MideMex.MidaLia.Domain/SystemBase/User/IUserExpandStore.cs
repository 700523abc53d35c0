using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Volo.Abp.Identity;

namespace MideMex.MidaLia.SystemBase.User;

/// <summary>
/// 用户扩展数据仓储
/// </summary>
public interface IUserExpandStore : IUserStore<IdentityUser>
{
    /// <summary>
    /// 通过手机号查询用户
    /// </summary>
    /// <returns></returns>
    public Task<IdentityUser> GetUserByPhoneNo(string phoneNumber);
}
