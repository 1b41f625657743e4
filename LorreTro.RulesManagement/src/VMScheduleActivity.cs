/*
 * Holds a virtual machine's scheduling activity: the machine's ID and name, its schedule, its
 * scheduling state and two timestamps, all set once in the constructor. The constructor's id
 * parameter becomes VMId.
 */
using System;

namespace LorreTro.RulesManagement
{
    public class VMScheduleActivity
    {
        public VMScheduleActivity(Guid id, string name, Guid scheduleId, VMSchedulingState state, DateTime initDate, DateTime statusDate)
        {
            this.VMId = id;
            this.Name = name;
            this.ScheduleId = scheduleId;
            this.State = state;
            this.InitDate = initDate;
            this.StatusDate = statusDate;
        }

        public Guid VMId { get; private set; }
        public string Name { get; private set; }
        public Guid ScheduleId { get; private set; }
        public VMSchedulingState State { get; private set; }
        public DateTime InitDate { get; private set; }
        public DateTime StatusDate { get; private set; }
    }
}
