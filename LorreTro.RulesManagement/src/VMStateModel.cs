/*
 * Persists VM state flags, per-VM settings, schedules and per-VM schedule activity rows through
 * the LINQ to SQL context `ctx` inherited from ModelBase, and creates any missing table on demand.
 * Settings reads go through a static cache that every instance shares under one lock, where an
 * entry is served for up to 15 seconds; a settings write replaces the cache entry, submits, and
 * then sends a pipe message. Schedules move through a cycle. ResetSchedulesStates sets them Idle
 * and recomputes stale next-run times. ProcessActiveSchedules turns each due schedule into
 * activity rows and marks it Running. UpdateStateRunningSchedules moves it to Idle or Ended once
 * none of its rows is Active or Pending, and RemoveRetainVMSchedules prunes old rows. Some methods
 * only queue changes on the context for a later SubmitChanges, while others submit themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using Diagnostic = LorreTro.VirtualFirewall.Diagnostic;
using Logging = LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.RulesManagement
{
    /// <summary>
    /// The settings cache and the submit lock object are static, so every instance in the process
    /// shares them, whatever DataContext each instance holds.
    /// </summary>
    public class VMStateModel : ModelBase, IDisposable
    {
        /// <summary>
        /// Length of time in which buffered VM Settings are considered to be valid
        /// </summary>
        private static TimeSpan BufferExpirePeriod = new TimeSpan(0, 0, 15);

        /// <summary>
        /// Object for locking acces to SettingsBuffer
        /// </summary>
        private static object SettingsLock = new object();

        /// <summary>
        /// Buffer for VM Settings
        /// </summary>
        private static Dictionary<Guid, BufferedObject<VMSettings>> SettingsBuffer = new Dictionary<Guid, BufferedObject<VMSettings>>();

        /// <summary>
        /// Static, so the object that GetSubmitSyncObject returns is the same one for every
        /// VMStateModel instance.
        /// </summary>
        static object syncSubmitChanges = new object();
        public VMStateModel()
            : base()
        {
        }

        /// <summary>
        /// Hands an existing DataContext to ModelBase, so this model can work on a context that is
        /// already in use instead of a new one.
        /// </summary>
        public VMStateModel(System.Data.Linq.DataContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Static entry point that opens its own model, disposed by the using block, and checks
        /// each table in the listed order.
        /// </summary>
        public static void CheckCreateTables()
        {
            try
            {
                using (VMStateModel vmModel = new VMStateModel())
                {
                    // A failure on one table leaves the tables after it unchecked. Any DbException
                    // that CheckCreateTable rethrows leaves this method, because only
                    // FileNotFoundException is caught below.
                    vmModel.CheckCreateTable<DbRule>();
                    vmModel.CheckCreateTable<DbVMState>();
                    vmModel.CheckCreateTable<DbVFWEvent>();
                    vmModel.CheckCreateTable<DbAVLogRecord>();
                    vmModel.CheckCreateTable<DbVMSettings>();
                    vmModel.CheckCreateTable<DbScheduleSettings>();
                    vmModel.CheckCreateTable<MonitoringTrendData>();
                    vmModel.CheckCreateTable<MonitoringTrendCharacteristic>();
                    vmModel.CheckCreateTable<DbVMScheduleActivity>();
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // A FileNotFoundException is logged as Critical and swallowed, so the caller
                // continues without knowing the tables may be missing.
                Logging.Logger.Write(string.Format(CultureInfo.InvariantCulture, "CheckCreateTables FileNotFoundException: {0}", 
                    ex.Message), "Diagnostic", TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Filters on the server, then takes the first row client-side through AsEnumerable.
        /// Returns null when the VM has no row.
        /// </summary>
        private DbVMState GetDbVMState(Guid vmId)
        {
            var table = ctx.GetTable<DbVMState>();
            var states = table.Where(data => data.VMId == vmId);
            var state = states.AsEnumerable().FirstOrDefault();
            return state;
        }

        internal VMState GetVMState(Guid vmId)
        {
            VMState vmStates = null;
            DbVMState state = GetDbVMState(vmId);
            if (state != null)
            {
                // The stored integer is a bit mask of VMStates flags; SetState combines them.
                vmStates = new VMState(state.State);
            }
            else
            {
                // A VM with no row gets a default VMState, so callers never receive null from this
                // method.
                vmStates = new VMState();
            }
            return vmStates;
        }

        /// <summary>
        /// Reads the whole DbVMState table. Dictionary.Add throws ArgumentException if two rows
        /// share a VMId.
        /// </summary>
        internal Dictionary<Guid, VMState> GetAllVMState()
        {
            var table = ctx.GetTable<DbVMState>();

            Dictionary<Guid, VMState> states = new Dictionary<Guid, VMState>();

            foreach (var state in table)
            {
                states.Add(state.VMId, new VMState(state.State));

            }
            return states;
        }

        /// <summary>
        /// Joins the string forms of the items with commas, e.g. 1, 2, 3 gives "1,2,3". A null list
        /// returns null and an empty list returns an empty string. A comma is added only after res
        /// is non-empty, so leading items whose string is empty add nothing.
        /// </summary>
        private static string ListToString(System.Collections.IEnumerable list)
        {
            if (list == null)
            {
                return null;
            }

            string res = String.Empty;
            foreach (object item in list)
            {
                if (!String.IsNullOrEmpty(res))
                {
                    res += ",";
                }
                res += item;
            }
            return res;
        }

        public bool IsChecked(Guid vmId, VMStates checkState)
        {
            VMState vmStates = GetVMState(vmId);
            if (vmStates == null)
            {
                return false;
            }
            return vmStates.IsChecked(checkState);
        }

        /// <summary>
        /// Only queues the delete on the context; the row is removed when SubmitChanges runs later.
        /// </summary>
        internal void RemoveState(Guid vmId)
        {
            try
            {
                DbVMState state = GetDbVMState(vmId);
                if (state != null)
                {
                    var table = ctx.GetTable<DbVMState>();
                    table.DeleteOnSubmit(state);
                }
            }
            catch (Exception ex)
            {
                // ThreadAbortException is left alone because the runtime raises it again at the
                // end of the catch block. Every other exception goes to the exception policy and
                // is not rethrown here.
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Sets or clears the flags in `state` on the VM's stored mask without touching other bits.
        /// Like RemoveState, it only changes tracked entities, so a later SubmitChanges is needed
        /// to persist them.
        /// </summary>
        internal void SetState(Guid vmId, bool bUpdated, VMStates state)
        {
            try
            {
                DbVMState dbState = GetDbVMState(vmId);
                if (dbState == null)
                {
                    dbState = new DbVMState();
                    dbState.VMId = vmId;
                    // A new row starts at 0 when clearing, so clearing a flag for an unknown VM
                    // still inserts a row with no flags set.
                    dbState.State = bUpdated ? (int)state : 0;
                    var table = ctx.GetTable<DbVMState>();
                    table.InsertOnSubmit(dbState);
                }

                if (bUpdated)
                {
                    // Example: a mask of 5 with flag 2 set becomes 5 | 2 = 7.
                    dbState.State |= (int)state;
                }
                else
                {
                    // Example: a mask of 5 with flag 4 cleared becomes 5 & ~4 = 1.
                    dbState.State &= ~(int)state;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Reads every settings row and bypasses the cache, so it always reflects the database. A
        /// duplicate VMId makes Add throw.
        /// </summary>
        public Dictionary<Guid, VMSettings> GetAllVMSettings()
        {
            var table = ctx.GetTable<DbVMSettings>();

            Dictionary<Guid, VMSettings> settings = new Dictionary<Guid, VMSettings>();

            foreach (var state in table.AsEnumerable<DbVMSettings>())
            {
                settings.Add(state.VMId, VMSettings.DeserializeOrNew(state.Settings));
            }
            return settings;
        }

        /// <summary>
        /// Builds the CREATE TABLE text for T's mapping through reflection on LINQ to SQL's
        /// SqlBuilder and executes it. Only DbException is caught, so reflection failures
        /// propagate.
        /// </summary>
        private void CreateTable<T>() where T : class
        {
            try
            {
                System.Data.Linq.Mapping.MetaTable metatable = ctx.Mapping.GetTable(typeof(T));

                // Get and invoke internal method
                Type type =
                    typeof(System.Data.Linq.DataContext).Assembly.GetType(@"System.Data.Linq.SqlClient.SqlBuilder");
                object statement = type.InvokeMember(@"GetCreateTableCommand",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.InvokeMethod,
                    null, null, new object[] { metatable }, CultureInfo.InvariantCulture);

                ctx.ExecuteCommand(statement.ToString());
            }
            catch (System.Data.Common.DbException ex)
            {
                // Any error other than this SQL CE code is rethrown; this code is tolerated so
                // that a create racing with an existing table does not fail.
                if (ex.HResult != -2147217857)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Probes T's table and creates it only when the probe fails with a table-missing error. On
        /// success nothing else happens.
        /// </summary>
        private void CheckCreateTable<T>() where T : class
        {
            try
            {
                var table = ctx.GetTable<T>();
                var elemets = table.Select(data => data);
                
                // The query is run only for its side effect. On a missing table SQL CE and SQLite
                // throw, and the catch below creates the table. The first row is taken client-side,
                // as SQLite has no TOP.
                var element = elemets.AsEnumerable().FirstOrDefault();     //will fail if table is missing
            }
            catch (System.Data.Common.DbException ex)
            {
                // Only the table-missing error (SQL CE's HResult, SQLite's message) leads to
                // creating the table; every other error propagates to the caller.
                if (ex.HResult == -2147217865 || ex.Message.Contains("no such table"))
                {
                    //table not found!
                    CreateTable<T>();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates VM Settings cache
        /// </summary>
        /// <param name="vmId">VM Id</param>
        public static void UpdateVMSettings(Guid vmId)
        {
            lock (SettingsLock)
            {
                if (vmId == Constant.AllMachinesId)
                {
                    SettingsBuffer.Clear();
                    return;
                }

                // Do nothing if update target settings not in buffer
                if (!SettingsBuffer.ContainsKey(vmId))
                {
                    return;
                }

                // Otherwise remove targer settings from buffer
                SettingsBuffer.Remove(vmId);
            }
        }

        /// <summary>
        /// Serves settings from the shared cache while the entry is younger than
        /// BufferExpirePeriod; otherwise it reloads from the database and re-caches. Example: an
        /// entry cached 10 s ago is returned as is, and one cached 16 s ago is reloaded.
        /// </summary>
        public VMSettings GetVMSettings(Guid vmId)
        {
            VMSettings vmSettings = null;

            // Buffering vm settings

            lock (SettingsLock)
            {
                // If vm settings in buffer and settings buffering time is still valid
                if (SettingsBuffer.ContainsKey(vmId) && (DateTime.Now - SettingsBuffer[vmId].BufferingTime) < BufferExpirePeriod)
                {
                    // Use settings from buffer
                    vmSettings = SettingsBuffer[vmId].Content;
                }
                else
                {
                    // Load settings from database
                    var table = ctx.GetTable<DbVMSettings>();
                    // The database read happens inside the lock, so concurrent loads by all
                    // instances are serialized.
                    var states = table.Where(data => data.VMId == vmId);
                    var dbSetting = states.AsEnumerable().FirstOrDefault();

                    // A missing row passes null to DeserializeOrNew, and that result is cached
                    // just like a loaded one.
                    vmSettings = VMSettings.DeserializeOrNew(dbSetting == null ? null : dbSetting.Settings);

                    // Update buffer
                    SettingsBuffer[vmId] = new BufferedObject<VMSettings>(vmSettings);
                }
            }
            // return settings
            return vmSettings;
        }

        /// <summary>
        /// Inserts or updates the VM's serialized settings, refreshes the cache with the given
        /// object, then submits. Because of that order, GetVMSettings returns this very instance
        /// for up to 15 seconds.
        /// </summary>
        public void SetVMSettings(Guid vmId, VMSettings settings)
        {
            var table = ctx.GetTable<DbVMSettings>();
            var data = table.Where(item => item.VMId == vmId);

            var dbSetting = data.AsEnumerable().FirstOrDefault();
            if (dbSetting == null)
            {
#pragma warning disable CA1303 // Do not pass literals as localized parameters
                dbSetting = new DbVMSettings();
                dbSetting.VMId = vmId;
                // `settings` is dereferenced in both branches, so a null argument throws here
                // before anything is queued.
                dbSetting.Settings = settings.SerializeToString();
                table.InsertOnSubmit(dbSetting);
            }
            else
            {
                dbSetting.Settings = settings.SerializeToString();
#pragma warning restore CA1303 // Do not pass literals as localized parameters
            }

            lock (SettingsLock)
            {
                SettingsBuffer[vmId] = new BufferedObject<VMSettings>(settings);
            }

            // If SubmitChanges throws, the notification below is not sent.
            SubmitChanges();
            SendUpdateVMSettingsNotification(vmId);
        }

        /// <summary>
        /// Queues deletion of every settings row for the VM without submitting. The cache entry is
        /// left in place, so GetVMSettings can still serve it until it expires or UpdateVMSettings
        /// drops it.
        /// </summary>
        internal void RemoveVMSettings(Guid vmId)
        {
            try
            {
                var table = ctx.GetTable<DbVMSettings>();
                var data = table.Where(item => item.VMId == vmId);
                // Count() issues a separate query before the delete is queued.
                if (data != null && data.Count() != 0)
                {
                    table.DeleteAllOnSubmit(data);
                }
            }
            catch (Exception ex)
            {
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Converts DbSchedule instance to Schedule instance
        /// </summary>
        /// <param name="dbSchedule">DbSchedule object</param>
        /// <returns>Schedule object</returns>
        private Schedule GetSchedule(DbScheduleSettings dbSchedule)
        {
            // The integer State is cast to SchedulingState, and Definition is deserialized from
            // the stored XML.
            Schedule schedule = new Schedule()
                       {
                           Id = dbSchedule.ScheduleId,
                           Name = dbSchedule.Name,
                           Description = dbSchedule.Description,
                           LastRunTime = dbSchedule.LastRunTime,
                           NextRunTime = dbSchedule.NextRunTime,
                           State = (SchedulingState)dbSchedule.State,
                           StartDateTime = dbSchedule.StartDateTime,
                           EndDateTime = dbSchedule.EndDateTime,
                           Definition = XmlSerialization.XmlDeserializer<ScheduleDefinition>(dbSchedule.Definition)
                       };

            return schedule;

        }

        /// <summary>
        /// Gets Schedule object by Id from internal database
        /// </summary>
        /// <param name="id">Schedule identifier</param>
        /// <returns>Schedule object</returns>
        private Schedule GetSchedule(Guid id)
        {
            // With AllMachinesId this yields the first of all schedules rather than one by id.
            return GetSchedules(id).FirstOrDefault();
        }


        /// <summary>
        /// Converts DbVMScheduleActivity instance to VMScheduleActivity instance
        /// </summary>
        /// <param name="schedule">DbVMScheduleActivity object</param>
        /// <returns>VMScheduleActivity object</returns>
        private VMScheduleActivity GetVMScheduleActivity(DbVMScheduleActivity schedule)
        {
            // The integer State is cast to VMSchedulingState. The other fields map one to one.
            VMScheduleActivity vmschedule = new VMScheduleActivity(schedule.VMId, schedule.Name, schedule.ScheduleId,
                (VMSchedulingState)schedule.State,
                schedule.InitDate,
                schedule.StatusDate);

            return vmschedule;
        }


        /// <summary>
        ///  Gets all Schedule objects from internal database
        /// </summary>
        /// <returns>List of Schedule objects</returns>
        public IEnumerable<Schedule> GetSchedules(Guid id)
        {
            // AllMachinesId selects every schedule unordered; any other id filters by ScheduleId
            // and orders by name.
            var table = ctx.GetTable<DbScheduleSettings>();

            var query = (id == Constant.AllMachinesId) ?
                table.Select(data => data) :
                table.Where(data => data.ScheduleId == id).OrderBy(data => data.Name);
            // The query is deferred and runs only when enumerated, so the caller must enumerate it
            // while this model's context is still usable. The conversion runs client-side for each
            // row.
            var schedules = query.Select(dbSch => GetSchedule(dbSch));
            return schedules;
        }

        /// <summary>
        /// Updates Schedule in internal database
        /// </summary>
        /// <param name="schedule">Schedule object</param>
        public void UpdateSchedule(Schedule schedule)
        {
            // Without a next run time to come the schedule gets one, as at start
            // (ResetSchedulesStates), so the running service picks it up.
            if (schedule.NextRunTime == null || schedule.NextRunTime < DateTime.Now)
                schedule.CalculateNextTime();

#pragma warning disable CA1303 // Do not pass literals as localized parameters
            // Looks up the row by Id and copies every field into it, inserting a new row when none
            // exists. ScheduleId is set only on insert.
            var table = ctx.GetTable<DbScheduleSettings>();
            var data = table.Where(item => item.ScheduleId == schedule.Id);

            var dbSchedule = data.AsEnumerable().FirstOrDefault();
            if (dbSchedule == null)
            {
                dbSchedule = new DbScheduleSettings();
                //Id
                dbSchedule.ScheduleId = schedule.Id;
                //Name
                dbSchedule.Name = schedule.Name;
                //Description
                dbSchedule.Description = schedule.Description;
                //LastRunTime
                dbSchedule.LastRunTime = schedule.LastRunTime;
                //NextRunTime
                dbSchedule.NextRunTime = schedule.NextRunTime;
                //State
                dbSchedule.State = (int)schedule.State;
                //StartDateTime
                dbSchedule.StartDateTime = schedule.StartDateTime;
                //EndDateTime
                dbSchedule.EndDateTime = schedule.EndDateTime;
                //Definition
                dbSchedule.Definition = XmlSerialization.XmlSerializeToString<ScheduleDefinition>(schedule.Definition);

                table.InsertOnSubmit(dbSchedule);

            }
            else
            {
                //Name
                dbSchedule.Name = schedule.Name;
                //Description
                dbSchedule.Description = schedule.Description;
                //LastRunTime
                dbSchedule.LastRunTime = schedule.LastRunTime;
                //NextRunTime
                dbSchedule.NextRunTime = schedule.NextRunTime;
                //State
                dbSchedule.State = (int)schedule.State;
                //StartDateTime
                dbSchedule.StartDateTime = schedule.StartDateTime;
                //EndDateTime
                dbSchedule.EndDateTime = schedule.EndDateTime;
                //Definition
                dbSchedule.Definition = XmlSerialization.XmlSerializeToString<ScheduleDefinition>(schedule.Definition);
            }
#pragma warning restore CA1303 // Do not pass literals as localized parameters

            // An empty Id is rejected with ArgumentException instead of being submitted.
            if (dbSchedule.ScheduleId == Guid.Empty)
            {
                throw new ArgumentException("ScheduleId must be non empty value");
            }

            SubmitChanges();
        }

        /// <summary>
        /// Deletes the schedule row and submits at once. Its activity rows in DbVMScheduleActivity
        /// are not touched.
        /// </summary>
        public void RemoveSchedule(Guid scheduleId)
        {
            var table = ctx.GetTable<DbScheduleSettings>();
            var query = table.Where(data => data.ScheduleId == scheduleId);
            var dbSchedule = query.AsEnumerable().FirstOrDefault();

            if (dbSchedule != null)
            {
                table.DeleteOnSubmit(dbSchedule);
                SubmitChanges();
            }
        }

        /// <summary>
        /// Remove Schedule instance from internal database
        /// </summary>
        /// <param name="id">Schedule identifier, or empty to remove all schedules</param>
        public void RemoveSchedules(Guid id)
        {
            // Here Guid.Empty, not AllMachinesId, means remove all.
            if (id != Guid.Empty)
            {
                RemoveSchedule(id);
                return;
            }

            var table = ctx.GetTable<DbScheduleSettings>();
            var schedulesId = table.Select(data => data.ScheduleId);

            // Each removal re-queries and submits on its own, so deleting n schedules makes n
            // submits.
            foreach (var scheduleId in schedulesId)
            {
                RemoveSchedule(scheduleId);
            }
        }

        /// <summary>
        /// Reset schedules states after service restart
        /// </summary>
        public void ResetSchedulesStates()
        {
            // Only schedules whose start/end window contains now are touched; rows outside the
            // window keep their state.
            var table = ctx.GetTable<DbScheduleSettings>();

            DateTime now = DateTime.Now;

            //next time for already active schedules
            var query = table.Where(data => 
                //ignore ended schedules
                (data.StartDateTime == null || data.StartDateTime < now) &&
                (data.EndDateTime == null || data.EndDateTime > now));

            foreach (var dbSchedule in query)
            {
                // Every in-window schedule, even one that was Running, is set to Idle.
                dbSchedule.State = (int)SchedulingState.Idle;

                //already has actual value from before restart
                if (dbSchedule.NextRunTime != null &&  dbSchedule.NextRunTime >= now)
                {
                    // A next run time still in the future is kept as it is.
                    continue;
                }

                Schedule schedule = GetSchedule(dbSchedule);
                schedule.CalculateNextTime();
                dbSchedule.NextRunTime = schedule.NextRunTime;
                // When CalculateNextTime finds no further run, the schedule is marked Ended.
                if (dbSchedule.NextRunTime == null)
                {
                    dbSchedule.State = (int)SchedulingState.Ended;
                }
            }
            // All changes go to the database in this one submit.
            SubmitChanges();
        }

        /// <summary>
        /// Remove all VM schedules executed before given time from internal database
        /// </summary>
        /// <param name="dtBefore">DateTiem limit about deleted VM schedule</param>
        public void RemoveRetainVMSchedules(DateTime dtBefore)
        {
            // Deletes every activity row whose StatusDate is older than dtBefore. StatusDate is
            // refreshed by UpdateStateActiveVMSchedule, so rows still changing are kept.
            var table = ctx.GetTable<DbVMScheduleActivity>();
            var dataVMSch = table.Where(data => data.StatusDate < dtBefore);

            foreach (var vmSch in dataVMSch)
            {
                table.DeleteOnSubmit(vmSch);
            }
            SubmitChanges();
        }

        /// <summary>
        /// update schedules states
        /// </summary>
        public void UpdateStateRunningSchedules()
        {
            // For each Running schedule, this advances a passed next run time and decides whether
            // the run has finished.
            var table = ctx.GetTable<DbScheduleSettings>();
            var schedules = table.Where(data => data.State == (int)SchedulingState.Running);

            foreach (var dbSchedule in schedules)
            {
                var tableVM = ctx.GetTable<DbVMScheduleActivity>();
                var vmSchedules = tableVM.Where(data => data.ScheduleId == dbSchedule.ScheduleId);

                //schedule parameters
                if (dbSchedule.NextRunTime != null && dbSchedule.NextRunTime < DateTime.Now)
                {
                    Schedule schedule = GetSchedule(dbSchedule);
                    schedule.CalculateNextTime();
                    dbSchedule.NextRunTime = schedule.NextRunTime;
                }

                //update VM state
                bool bComplete = true;
                // Only Active or Pending rows keep the schedule Running; rows in any other state,
                // Idle included, count as finished.
                foreach (var vmSchedule in vmSchedules)
                {
                    if ((vmSchedule.State == (int)VMSchedulingState.Active) ||
                            (vmSchedule.State == (int)VMSchedulingState.Pending))
                    {
                        bComplete = false;
                        break;
                    }
                }

                // Example: rows in Active and Idle keep it Running. Once neither Active nor
                // Pending remains, it becomes Ended if no next run time exists, otherwise Idle.
                if (bComplete)
                {
                    dbSchedule.State = dbSchedule.NextRunTime == null ? (int)SchedulingState.Ended : (int)SchedulingState.Idle;
                }

            }

            SubmitChanges();

        }

        /// <summary>
        /// Get all active schedules
        /// </summary>
        /// <param name="dtFrom">Begin datetime period</param>
        /// <param name="dtTo">End datetime period</param>
        public void ProcessActiveSchedules(DateTime dtFrom, DateTime dtTo)
        {
#pragma warning disable CA1303 // Do not pass literals as localized parameters
            // Starts every due schedule: its window contains now, it is not Running, and its
            // NextRunTime lies in the half-open interval (dtFrom, dtTo]. Example: with dtFrom
            // 10:00 and dtTo 10:05, a run at 10:05 starts but one at 10:00 does not, so
            // back-to-back calls sharing a boundary start a run only once.
            var table = ctx.GetTable<DbScheduleSettings>();
            DateTime now = DateTime.Now;

            // are there new policies started since last run?
            var query = table.Where(data => 
                (data.StartDateTime == null || data.StartDateTime < now) &&
                (data.EndDateTime == null || data.EndDateTime > now) &&
                data.State != (int)SchedulingState.Running &&
                (data.NextRunTime != null && data.NextRunTime > dtFrom
                && data.NextRunTime <= dtTo))
                .OrderBy(data => data.NextRunTime);

            //New Windows are appeared in result list. and should be processed
            foreach (var dbSchedule in query)
            {
                // Due schedules are handled in NextRunTime order, and all inserts and updates are
                // saved by the single submit at the end.
                var tableVM = ctx.GetTable<DbVMScheduleActivity>();

                //start segment of schedules
                Schedule schedule = GetSchedule(dbSchedule);

                // The next time is computed before LastRunTime is stamped, and it is written back
                // to the row below.
                schedule.CalculateNextTime();

                // Add records that indicates scanning by schedule for HOST OS
                if (schedule.Definition.Item.ScanHost)
                {
                    // The host scan gets its own activity row, keyed by AllMachinesId instead of a
                    // VM id.
                    DbVMScheduleActivity vmSchedActivity = new DbVMScheduleActivity();

                    vmSchedActivity.id = Guid.NewGuid();
                    vmSchedActivity.VMId = LorreTro.CommonHelpers.Constant.AllMachinesId;
                    vmSchedActivity.ScheduleId = dbSchedule.ScheduleId;
                    vmSchedActivity.Name = dbSchedule.Name;
                    vmSchedActivity.State = (int)VMSchedulingState.Idle;
                    vmSchedActivity.InitDate = now;
                    vmSchedActivity.StatusDate = now;

                    tableVM.InsertOnSubmit(vmSchedActivity);
                }

                //schedule VMs. add only activeVMs.
                foreach (var idValuePair in this.GetAllVMState())
                {
                    //add VMs to dispatch schedules
                    if (!idValuePair.Value.AVCheckEnabled)
                    {
                        continue;
                    }

                    // Each new activity row starts Idle, with InitDate and StatusDate set to the
                    // same `now` as the schedule's LastRunTime.
                    DbVMScheduleActivity vmSchedActivity = new DbVMScheduleActivity();

                    vmSchedActivity.id = Guid.NewGuid();
                    vmSchedActivity.VMId = idValuePair.Key;
                    vmSchedActivity.ScheduleId = dbSchedule.ScheduleId;
                    vmSchedActivity.Name = dbSchedule.Name;
                    vmSchedActivity.State = (int)VMSchedulingState.Idle;
                    vmSchedActivity.InitDate = now;
                    vmSchedActivity.StatusDate = now;

                    tableVM.InsertOnSubmit(vmSchedActivity);
                }

                //Update schedule parameters
                dbSchedule.LastRunTime = now;
                dbSchedule.NextRunTime = schedule.NextRunTime;
                // Running excludes the schedule from later ProcessActiveSchedules calls until
                // UpdateStateRunningSchedules or ResetSchedulesStates sets it Idle again.
                dbSchedule.State = (int)SchedulingState.Running;
            }

            SubmitChanges();
#pragma warning restore CA1303 // Do not pass literals as localized parameters
        }


        /// <summary>
        /// Gets all VM with given state
        /// </summary>
        /// <param name="state">Sheduling state of VM</param>
        /// <returns>List of VM</returns>
        public IEnumerable<KeyValuePair<Guid, Guid>> GetVMSchedulesWithState(VMSchedulingState state)
        {
            var table = ctx.GetTable<DbVMScheduleActivity>();
            var query = table.Where(data => data.State == (int)state);

            // Yields (VMId, activity row id) pairs lazily. Host-scan rows carry AllMachinesId as
            // the key.
            return query.Select(vmsch => new KeyValuePair<Guid, Guid>(vmsch.VMId, vmsch.id));
        }

        /// <summary>
        /// Removes VM schedule record
        /// </summary>
        /// <param name="id">Identifier of VM schedule record</param>
        public void RemoveVMSchedule(Guid id)
        {
            // Only queues the delete; nothing is submitted here.
            var table = ctx.GetTable<DbVMScheduleActivity>();
            var query = table.Where(data => data.id == id);
            var dbVMSchedule = query.AsEnumerable().FirstOrDefault();

            if (dbVMSchedule != null)
            {
                table.DeleteOnSubmit(dbVMSchedule);
            }
        }

        /// <summary>
        /// Gets all VM schedules records associated with given VM Id
        /// </summary>
        /// <param name="vmId">VM identifier</param>
        /// <returns>List of VMScheduleActivity</returns>
        public IEnumerable<VMScheduleActivity> GetAllVMSchedules(Guid vmId)
        {
            var table = ctx.GetTable<DbVMScheduleActivity>();
            // Guid.Empty returns every activity row; any other id filters by VMId. The result is
            // deferred like GetSchedules.
            var query = (vmId == Guid.Empty) ?
                table.Select(data => data) :
                table.Where(data => data.VMId == vmId);

            return query.Select(vmSchedule => GetVMScheduleActivity(vmSchedule));
        }

        /// <summary>
        /// Updates state of VMScheduleActivity record by Id
        /// </summary>
        /// <param name="id">VMScheduleActivity identifier</param>
        /// <param name="state">New state for VMScheduleActivity</param>
        public void UpdateStateActiveVMSchedule(Guid id, VMSchedulingState state)
        {
            // Sets the new state and stamps StatusDate, which controls when
            // RemoveRetainVMSchedules prunes the row. It does not submit, and an unknown id is
            // ignored.
            var table = ctx.GetTable<DbVMScheduleActivity>();
            var query = table.Where(data => data.id == id);
            var dbVMSchedule = query.AsEnumerable().FirstOrDefault();

            if (dbVMSchedule != null)
            {
                dbVMSchedule.State = (int)state;
                dbVMSchedule.StatusDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Sends a VMSettings-typed message with a fresh message Id and the changed VM's id through
        /// PipeHelper, then logs a Verbose entry with a millisecond timestamp.
        /// </summary>
        private static void SendUpdateVMSettingsNotification(Guid vmId)
        {
            PipeMessageData pipeData = new PipeMessageData(PipeMessageData.TypeOfData.VMSettings);
            pipeData.Id = Guid.NewGuid();
            pipeData.VMId = vmId;

            PipeHelper<PipeMessageData>.SendMessage(@"vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC", pipeData);
            Logging.Logger.Write(String.Format(CultureInfo.InvariantCulture, 
                "{0} After Send Update Rules Notification for VM with Id: {1}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"), vmId), 
                "Diagnostic", TraceEventType.Verbose);
        }

        #region Implementation of abstract ModelBase methods
        /// <summary>
        /// ModelBase override returning the shared static lock object.
        /// </summary>
        protected override object GetSubmitSyncObject()
        {
            return syncSubmitChanges;
        }

        #endregion
    }
}
