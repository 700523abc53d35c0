/*
 * Supplies the catalogue of formula functions with example descriptions and computes the values of
 * the system functions for the current caller. GetFunctions builds a fixed list and can filter it
 * by category. GetSystemFunctionData and GetSystemFunctionDataToString walk the system entries and
 * ask GetFunctionValue for each value; the second turns each value into a literal. The two
 * organisation functions find the caller's first organisation unit through the identity user
 * manager, and for the root they climb ParentId links through the organisation unit repository.
 * Any function that reads the user's organisation needs an authenticated caller who belongs to a
 * unit; otherwise a UserFriendlyException is thrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using MideMex.MidaLia.Functions;

namespace MideMex.MidaLia.BusinessDefinitions.Functions;

/// <summary>
/// The injected current user is ambient per-request state, so the values the system functions
/// return depend on who is calling.
/// </summary>
public class FunctionManager : DomainService
{
    /// <summary>
    /// Supplies the authentication flag, the Id and the Name that the system functions read.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    private readonly OrganizationUnitManager _organizationUnitManager;
    /// <summary>
    /// Used to reload the user's organisation unit by id and to fetch each parent while walking to
    /// the root.
    /// </summary>
    private readonly IRepository<OrganizationUnit, Guid> _organizationUnitRepository;
    /// <summary>
    /// Resolves the current user entity and the organisation units it belongs to.
    /// </summary>
    private readonly IdentityUserManager _identityUserManager;

    public FunctionManager(ICurrentUser currentUser,
        OrganizationUnitManager organizationUnitManager,
        IRepository<OrganizationUnit, Guid> organizationUnitRepository,
        IdentityUserManager identityUserManager)
    {
        _currentUser = currentUser;
        _organizationUnitManager = organizationUnitManager;
        _organizationUnitRepository = organizationUnitRepository;
        _identityUserManager = identityUserManager;
    }

    /// <summary>
    /// Rebuilds the full list of 33 entries on every call: 10 math, 7 date, 7 text, 4 conditional
    /// and 5 system. A null functionType skips the WhereIf filter and returns all of them.
    /// FunctionType.SystemFunction returns the five GET entries in this order: GETSYSTEMDATE,
    /// GETCURRENTUSERID, GETCURRENTUSERNAME, GETCURRENTUSERROOTORG, GETCURRENTUSERORG. The Describe
    /// texts are for display only; no evaluation here reads them.
    /// </summary>
    public List<PageFunction> GetFunctions(FunctionType? functionType)
    {
        return new List<PageFunction>
        {
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "ABS", Describe = "例子：ABS(-4)，结果：4" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "FLOOR", Describe = "例子：FLOOR(-3.1) 结果：-4" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "ROUND", Describe = "例子：ROUND(626.3, -3) 结果：1000" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "ROUNDDOWN", Describe = "例子：ROUNDDOWN(-3.14159, 2) 结果：-3.14" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "ROUNDUP", Describe = "例子：ROUNDUP(626.3, -3) 结果：-3.15" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "SUM", Describe = "例子：SUM(-5,10，20) 结果：35" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "SUMIF", Describe = "例子：SUMIF([2,4,8,16], '>5') 结果：24" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "AVERAGE", Describe = "获取平均值，例子：AVERAGE([2,4], [8,16]) 结果：7.5" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "COUNT", Describe = "获取个数，例子：COUNT([1,2], [3,4]) 结果：4" },
            new PageFunction { FunctionType = FunctionType.MathFunction, FunctionName = "COUNTIF", Describe = "有条件获取个数，例子：COUNTIF(['Caen', 'Melbourne', 'Palo Alto', 'Singapore'], 'a') 结果：3" },

            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "DAY", Describe = "例子：DAY('2024-12-13') 结果：13" },
            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "MONTH", Describe = "例子：MONTH('7/18/2011 7:45:22 AM') 结果：7" },
            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "YEAR", Describe = "例子：YEAR('7/18/2011 7:45:22 AM') 结果：2021" },
            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "DAYS", Describe = "例子：DAYS('2024-03-15','2024-03-01') 结果：14" },
            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "HOUR", Describe = "例子：HOUR('7/18/2011 7:45:00 AM') 结果：7" },
            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "MINUTE", Describe = "例子：MINUTE('7/18/2011 7:45:00 AM') 结果：45" },
            new PageFunction { FunctionType = FunctionType.DateFunction, FunctionName = "SECOND", Describe = "例子：SECOND('7/18/2011 7:45:22 AM') 结果：22" },

            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "CONCATENATE", Describe = "字符合并：CONCATENATE('Andreas', ' ', 'Hauser') 结果：Andreas Hauser" },
            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "EXACT", Describe = "函数可以比较两个文本是否完全相同，完全相同则返回true，否则返回false 例子：EXACT('品牌A', '品牌B') 结果：false" },
            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "LEFT", Describe = "取左边几位  例：LEFT('Sale Price', 4)  结果：Sale" },
            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "RIGHT", Describe = "取右边几位 例：RIGHT('Sale Price', 5) 结果:Price" },
            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "LEN", Describe = "返回长度  例：LEN('Phoenix, AZ')  结果：11" },
            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "CONVERTOCAPITALLETTERS", Describe = "取文字首字母大写 例‘爱我中国' 结果：AWZH" },
            new PageFunction { FunctionType =  FunctionType.TextFunction, FunctionName = "NUMBERTORMB", Describe = "数字转人民币大写  例：1314.52  结果：壹叁壹肆圆伍角贰分" },

            new PageFunction { FunctionType = FunctionType.IfFunction, FunctionName = "AND", Describe = "例子：AND(true, false, true) 结果：false" },
            new PageFunction { FunctionType = FunctionType.IfFunction, FunctionName = "OR", Describe = "任意为真则返回true 例：OR(true, false, true)  结果true" },
            new PageFunction { FunctionType = FunctionType.IfFunction, FunctionName = "IF", Describe = "判断条件，结果为true的返回值  IF(true, 'Hello!', 'Goodbye!') 结果 Hello" },
            new PageFunction { FunctionType = FunctionType.IfFunction, FunctionName = "IFS", Describe = "判断条件，结果为true的返回值  IFS(false, 'Hello!', true, 'Goodbye!') 结果：Goodbye!" },

            new PageFunction { FunctionType = FunctionType.SystemFunction, FunctionName = "GETSYSTEMDATE", Describe = "获取服务器当前时间  YYYY-MM-DD:HH mm ss" },
            new PageFunction { FunctionType = FunctionType.SystemFunction, FunctionName = "GETCURRENTUSERID", Describe = "获取当前用户ID" },
            new PageFunction { FunctionType = FunctionType.SystemFunction, FunctionName = "GETCURRENTUSERNAME", Describe = "获取当前用户名称" },
            new PageFunction { FunctionType = FunctionType.SystemFunction, FunctionName = "GETCURRENTUSERROOTORG", Describe = "获取当前用户组织架构" },
            new PageFunction { FunctionType = FunctionType.SystemFunction, FunctionName = "GETCURRENTUSERORG", Describe = "获取当前用户部门" }

        }.WhereIf(functionType != null, a => a.FunctionType == functionType).ToList();
    }

    /// <summary>
    /// Maps each system function name to its raw value, evaluated in list order. The
    /// root-organisation entry is evaluated before the department entry, so an unauthenticated or
    /// unassigned user makes the whole call throw at GETCURRENTUSERROOTORG, and no partial
    /// dictionary is returned.
    /// </summary>
    public Dictionary<string, object> GetSystemFunctionData()
    {
        Dictionary<string, object> valuePairs = new Dictionary<string, object>();
        foreach (var function in GetFunctions(FunctionType.SystemFunction))
        {
            valuePairs[function.FunctionName] = GetFunctionValue(function.FunctionName);
        }

        return valuePairs;
    }

    /// <summary>
    /// Walks the same entries as GetSystemFunctionData but returns each value as expression text.
    /// </summary>
    public Dictionary<string, string> GetSystemFunctionDataToString()
    {
        Dictionary<string, string> valuePairs = new Dictionary<string, string>();
        foreach (var function in GetFunctions(FunctionType.SystemFunction))
        {
            // The switch below quotes dates as 'yyyy-MM-dd HH:mm:ss.fff' with milliseconds, and it
            // also quotes Guids and strings in single quotes. int and decimal values stay bare.
            // For example, the user Id arrives boxed as a Guid and comes out wrapped in quotes.
            var value = GetFunctionValue(function.FunctionName);
            // 处理不同类型的值
            var formattedValue = value switch
            {
                DateTime date => $"'{date:yyyy-MM-dd HH:mm:ss.fff}'", // ISO 8601格式
                Guid guid => $"'{guid}'",
                int i => i.ToString(),
                decimal d => d.ToString(),
                string s => $"'{s}'",
                _ => $"'{value}'" // 其他类型转为字符串
            };
            valuePairs[function.FunctionName] = formattedValue;
        }

        return valuePairs;
    }

    /// <summary>
    /// Returns the live value for one system function name. GETSYSTEMDATE gives DateTime.Now in
    /// server local time, GETCURRENTUSERID the nullable user Id, GETCURRENTUSERNAME the user name,
    /// and the two organisation functions the Id of the department or of the root organisation. Any
    /// other name, including the non-system functions, falls through the switch and returns the
    /// bare object created above rather than null.
    /// </summary>
    public object GetFunctionValue(string function)
    {
        var result = new object();
        switch (function)
        {
            case "GETSYSTEMDATE":
                result = DateTime.Now;
                break;
            case "GETCURRENTUSERID":
                result = _currentUser.Id;
                break;
            case "GETCURRENTUSERNAME":
                result = _currentUser.Name;
                break;
            case "GETCURRENTUSERORG":
                // Waits synchronously on the async lookup so this method can stay synchronous. It
                // throws when the user is unauthenticated or has no organisation unit.
                result = GetUserDirectDepartmentAsync().GetAwaiter().GetResult().Id;
                break;
            case "GETCURRENTUSERROOTORG":
                // Resolves the department first and then climbs from it, so the result is the top
                // ancestor of the same unit that GETCURRENTUSERORG reports.
                result = GetRootOrganizationAsync(GetUserDirectDepartmentAsync().GetAwaiter().GetResult()).GetAwaiter().GetResult().Id;
                break;
        }

        return result;
    }

    /// <summary>
    /// 获取用户直属部门
    /// </summary>
    /// <exception cref="UserFriendlyException"></exception>
    private async Task<OrganizationUnit> GetUserDirectDepartmentAsync()
    {
        // Checked before GetId(), which needs an authenticated user id.
        if (!_currentUser.IsAuthenticated)
        {
            throw new UserFriendlyException("用户未登录", null, null, null, LogLevel.Warning);
        }

        var user = await _identityUserManager.GetByIdAsync(_currentUser.GetId());
        // The second argument is includeDetails set to false. The unit is reloaded by id below, so
        // only its Id is used from this list.
        var ous = await _identityUserManager.GetOrganizationUnitsAsync(user, false);

        if (ous.IsNullOrEmpty())
        {
            throw new UserFriendlyException("当前用户未分配任何组织", null, null, null, LogLevel.Warning);
        }

        // When the user belongs to several units, the one the manager returns first is treated as
        // the direct department.
        var orgUnitId = ous.First().Id;
        var orgUnit = await _organizationUnitRepository.GetAsync(orgUnitId);

        return orgUnit;
    }

    /// <summary>
    /// 通过用户直属部门递归向上获取直到根组织
    /// </summary>
    public async Task<OrganizationUnit> GetRootOrganizationAsync(OrganizationUnit orgUnit)
    {
        // 构建当前组织到根组织的路径
        var currentUnit = orgUnit;

        // Each step costs one repository read. For a department C under B under root A, C.ParentId
        // loads B, B.ParentId loads A, and A has no parent, so A is returned after two reads. A
        // unit that is already a root is returned as is, with no read.
        while (currentUnit.ParentId != null)
        {
            currentUnit = await _organizationUnitRepository.GetAsync(currentUnit.ParentId.Value);
        }

        return currentUnit;
    }
}

/// <summary>
/// One catalogue row: the category, the name used in formulas and as the dictionary key, and a
/// readable example.
/// </summary>
public class PageFunction
{
    public FunctionType FunctionType { get; set; }

    public string FunctionName { get; set; }

    public string Describe { get; set; }
}
