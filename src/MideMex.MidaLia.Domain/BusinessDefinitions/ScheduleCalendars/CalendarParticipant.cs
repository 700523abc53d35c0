/*
 * Guid-keyed entity holding one calendar participant's id, name and CalendarPermissionType value.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;



namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;




public class CalendarParticipant : Entity<Guid>
{
    public Guid ParticipantId { get; set; }
    public string ParticipantName { get; set; }
    public CalendarPermissionType CalendarPermissionType { get; set; }

}
