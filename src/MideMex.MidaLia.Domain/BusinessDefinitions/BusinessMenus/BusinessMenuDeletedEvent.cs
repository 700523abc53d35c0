/*
 * Entity-deleted event data that carries a removed BusinessMenu and passes it straight to the base
 * event.
 */
using Volo.Abp.Domain.Entities.Events;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus
{
    /// <summary>
    /// 业务菜单对象的删除事件信息
    /// </summary>
    public class BusinessMenuDeletedEvent : EntityDeletedEventData<BusinessMenu>
    {
        public BusinessMenuDeletedEvent(BusinessMenu entity) : base(entity)
        {
        }
    }
}
