using Volo.Abp.Modularity;

namespace MideMex.MidaLia;

/// <summary>
/// 共享领域模块：系统字典枚举所在的程序集与命名空间
/// </summary>
public class MidaLiaDomainSharedModule : AbpModule
{
}
