/*
 * Stores and reads per-VM log records. AddLogRecord copies an incoming record into a new row with
 * a fresh Guid key and submits it at once. GetLogRecords returns one VM's rows, oldest first,
 * copied back into the shared record type.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;

namespace LorreTro.RulesManagement
{
  public class AVLogModel : ModelBase
  {

    public void AddLogRecord(CommonHelpers.CommonData.AVLogRecord newEvent)
    {
      DbAVLogRecord rec = new DbAVLogRecord();
      rec.Id = Guid.NewGuid();
      rec.VMId = newEvent.VMId;
      rec.RecordBody = newEvent.RecordBody;
      rec.EventTime = newEvent.Time;
      Table<DbAVLogRecord> t = ctx.GetTable<DbAVLogRecord>();
      t.InsertOnSubmit(rec);

      SubmitChanges();
    }

    public IEnumerable<CommonHelpers.CommonData.AVLogRecord> GetLogRecords(Guid vmId)
    {
      var tbl = ctx.GetTable<DbAVLogRecord>();
      // Ordering by EventTime hands callers the log in time order, and the loop below runs the
      // query once into a list, so the caller gets a finished list rather than a live query.
      var logQuery = tbl.Where(data => data.VMId == vmId).OrderBy(data => data.EventTime);
      List<CommonHelpers.CommonData.AVLogRecord> list = new List<CommonHelpers.CommonData.AVLogRecord>();
      foreach (var log in logQuery)
      {
        CommonHelpers.CommonData.AVLogRecord rec = new CommonHelpers.CommonData.AVLogRecord();
        rec.VMId = log.VMId;
        rec.Time = log.EventTime;
        rec.RecordBody = log.RecordBody;
        list.Add(rec);
      }
      return list;
    }

    /// <summary>
    /// Static, so every AVLogModel instance returns this one object from GetSubmitSyncObject, while
    /// the other model classes return their own objects.
    /// </summary>
    static object syncSubmitChanges = new object();
    protected override object GetSubmitSyncObject()
    {
      return syncSubmitChanges;
    }
  }
}
