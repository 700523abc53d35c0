namespace MideMex.MidaLia.PageDefinitions;

/// <summary>
/// 页面或流程绑定的通知
/// </summary>
public class BindNotification
{
}
