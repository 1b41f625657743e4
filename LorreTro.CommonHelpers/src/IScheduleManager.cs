/*
 * Contract for storing, removing by id and listing Schedule objects, with success reported as a
 * bool.
 */
using System;
using System.Collections.Generic;

namespace LorreTro.CommonHelpers
{
    public interface IScheduleManager
    {
        bool SetSchedule(Schedule schedule);
        bool RemoveSchedule(Guid scheduleId);
        List<Schedule> GetSchedules();
    }
}
