using System;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Manager.Interfaces
{
    public class CustomAlarmInfo
    {
        public uint RepeatCount;

        public CustomAlarmInfo(EventLevels level, Guid vmId, string source, string description, string fullDescription)
        {
            Level = level;
            AlarmVmId = vmId;
            Source = source;
            Description = description;
            FullDescription = fullDescription;
        }
        public CustomAlarmInfo(EventLevels level, Guid vmId, string source, CounterType? counterType = null, float value = 0, string suffix = null)
            : this(level,vmId,source,null,null)
        {
            Description = String.Format(CounterTrendingExceededThresholdFormat, counterType,
                                             value+suffix);
            CounterType = counterType;
            Value = value;
        }

        public Guid AlarmVmId     { get; }
        public string Source      { get; }
        public EventLevels Level  { get; }
        public string Description { get; }
        public string FullDescription { get; }
        public CounterType? CounterType { get; }
        public float Value { get; }

        private const string CounterTrendingExceededThresholdFormat = "The '{0}' counter is trending to exceed the threshold value of {1}";

        public bool IsEqual(object obj)
        {
            var vo = obj as CustomAlarmInfo;
            return (vo != null && vo.AlarmVmId == AlarmVmId && vo.Level == Level && vo.Source == Source && vo.CounterType == CounterType
                && vo.Description == Description) ;
        }
    }
}
