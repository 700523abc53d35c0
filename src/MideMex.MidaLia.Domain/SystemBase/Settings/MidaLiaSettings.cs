/*
 * Static class whose only member is a private name prefix constant.
 */
namespace MideMex.MidaLia.SystemBase.Settings;

public static class MidaLiaSettings
{
    private const string Prefix = "MidaLia";

}
