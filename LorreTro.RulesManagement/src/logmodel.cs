/*
 * Stores events in the EventLog table and keeps that log within limits set in each VM's settings.
 * The add methods insert serialized rows, trim each affected VM's log through PrepareLog, and then
 * submit once. GetEvents deletes rows older than the retention window before returning the rest
 * deserialized. ApplyVMSettings trims to a new record count through LINQ instead of raw SQL. Every
 * instance returns one static lock object as its submit synchronization object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.RulesManagement
{
    public class LogModel : ModelBase
    {
		/// <summary>
		/// Static, so all LogModel instances share this one lock.
		/// </summary>
		static object syncSubmitChanges = new object();

        public void AddLogEventList(List<VFWEvent> newEventList)
        {
            var dbEventTable = ctx.GetTable<DbVFWEvent>();
            // Deferred and read again at the trim loop, so a VM with several events in the list is
            // trimmed once per event.
            var vmIdList = newEventList.Select(o => o.VMId);

            foreach (var @event in newEventList)
            {
                var dbEvent = new DbVFWEvent();
                dbEvent.Id = Guid.NewGuid();
                dbEvent.VMId = @event.VMId;
                dbEvent.EventSerialized = @event.SerializeToString();
                dbEvent.EventTime = @event.Time;

                dbEventTable.InsertOnSubmit(dbEvent);
            }

            VMSettings settings;
            // Built on this same context, so settings are read through the context that holds the
            // pending inserts.
            using (var modelVms = new VMStateModel(ctx))
            {
                foreach (var vmId in vmIdList)
                {
                    settings = modelVms.GetVMSettings(vmId);
                    // A VM without settings gets no trimming.
                    if (settings != null)
                        PrepareLog(vmId, settings);
                }
            }

            // PrepareLog's deletes run at once, but the inserts wait for this submit. With
            // LogRecordsCount 100 and 100 stored rows, adding one event deletes nothing and leaves
            // 101 rows.
            SubmitChanges();
        }

        public void AddLogEvent(VFWEvent newEvent)
        {
            var dbEvent = new DbVFWEvent();
            dbEvent.Id = Guid.NewGuid();
            dbEvent.VMId = newEvent.VMId;
            dbEvent.EventSerialized = newEvent.SerializeToString();
            dbEvent.EventTime = newEvent.Time;

            var dbEventTable = ctx.GetTable<DbVFWEvent>();
            dbEventTable.InsertOnSubmit(dbEvent);

            using (var modelVms = new VMStateModel(ctx))
            {
                var settings = modelVms.GetVMSettings(newEvent.VMId);
                if (settings != null)
                    PrepareLog(newEvent.VMId, settings);
            }

            SubmitChanges();
        }

        public void ClearVMLog(Guid vmId)
        {
            ctx.ExecuteCommand("DELETE FROM EventLog WHERE VMId = {0}", vmId);
            // Uses the context's SubmitChanges directly, not the model's own SubmitChanges.
            ctx.SubmitChanges();
        }

        private void PrepareLog(Guid vmId, VMSettings settings)
        {
            // Formatted with the invariant culture, so plain digits are joined into the SQL text.
            // The VM id goes in as the {0} parameter.
            var recordsCount = settings.LogRecordsCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (DatabaseConfigurator.IsCompactEngine)
            {
                // OFFSET skips the newest N rows and deletes the rest. With N 50 and 60 rows, the
                // 10 oldest go.
                ctx.ExecuteCommand("DELETE FROM EventLog WHERE Id IN (SELECT Id FROM EventLog WHERE (VMId = {0}) ORDER BY EventTime DESC OFFSET " + recordsCount + " ROWS)", vmId);
            }
            else
            {
                // The newest row gets RowNum 1, so rows numbered above the count are deleted.
                ctx.ExecuteCommand("WITH OrderedEvents AS ( SELECT ROW_NUMBER() OVER(ORDER BY EventTime DESC) RowNum, * FROM EventLog  WHERE VMId = {0} ) DELETE FROM EventLog WHERE Id in (SELECT Id from OrderedEvents WHERE RowNum > " + recordsCount + ")", vmId);
            }
        }

        public IEnumerable<LorreTro.CommonHelpers.CommonData.VFWEvent> GetEvents(Guid vmId)
        {
            LorreTro.CommonHelpers.CommonData.VMSettings settings = null;
            using (var modelVms = new VMStateModel())
            {
                settings = modelVms.GetVMSettings(vmId);
                // Falls back to default settings so the retention window still has a value.
                if (settings == null) settings = new VMSettings();
            }
            TimeSpan TSLogRetention = new TimeSpan(days: settings.LogRetentionDays, hours: 0, minutes: 0, seconds: 0);
            // With LogRetentionDays 7, the cutoff is seven days before the local current time.
            DateTime StartDate = DateTime.Now - TSLogRetention;
            var dbEvents = ctx.GetTable<DbVFWEvent>();
            var paramVMIdList = dbEvents.Where(data => data.VMId == vmId);
            var filtredEvents = paramVMIdList.Where(data => data.EventTime < StartDate);
            var actualEvents = paramVMIdList.Where(data => data.EventTime >= StartDate);
            // Count runs the query. Deleting and submitting happen only when old rows exist.
            if (filtredEvents.Count() != 0)
            {
                dbEvents.DeleteAllOnSubmit(filtredEvents);
                this.SubmitChanges();
            }
            // Returned lazily, so rows are read and deserialized only when the caller enumerates.
            return actualEvents.Select(dbEvent => DeserializeData(dbEvent));
        }

        private static VFWEvent DeserializeData(DbVFWEvent dbEvent)
        {
            var @event = VFWEvent.Deserialize(dbEvent.EventSerialized);
            return @event;
        }

        public void ApplyVMSettings(Guid vmId, VMSettings newSettings)
        {
            var dbEvents = ctx.GetTable<DbVFWEvent>();
            IQueryable<DbVFWEvent> eventsForVM = dbEvents.Where(data => data.VMId == vmId).OrderByDescending(data => data.EventTime);
            // Keeps the newest LogRecordsCount rows. With 30 and 45 rows, the 15 oldest are
            // deleted.
            eventsForVM = eventsForVM.Skip(newSettings.LogRecordsCount);
            dbEvents.DeleteAllOnSubmit(eventsForVM);
            this.SubmitChanges();
        }

        protected override object GetSubmitSyncObject()
        {
            return syncSubmitChanges;
        }

    }
}
