
/*
 * Holds database naming constants and default credentials for the initial admin account.
 */
namespace MideMex.MidaLia;

public static class MidaLiaConsts
{
    public const string DbTablePrefix = "App";
    public const string DbSchema = null;
    public const string AdminEmailDefaultValue = "admin@abp.io";
    public const string AdminPasswordDefaultValue = "1q2w3E*";
}
