/*
 * Gives monitoring code typed access to the context's tables and deletes a computer's stored
 * trends. ShortTermTrendBuilder reads and queues trend rows through GetTable.
 */
using System;
using System.Linq;
using System.Data.Linq;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.RulesManagement
{
  public class MonitoringModel : ModelBase
  {
    internal Table<TEntity> GetTable<TEntity>() where TEntity : class
    {
      return ctx.GetTable<TEntity>();
    }

    static object syncSubmitChanges = new object();
    public void RemoveMachine(Guid id)
    {
      try
      {
        Table<MonitoringTrendData> tbl = this.GetTable<MonitoringTrendData>();
        Table<MonitoringTrendCharacteristic> chl = this.GetTable<MonitoringTrendCharacteristic>();
        var trends = tbl.Where(td => td.idComputer == id);
        // Each trend's characteristic rows are queued for deletion ahead of the trend rows
        // themselves. All of these deletions go out in the single SubmitChanges below.
        foreach (var trendId in trends.Select(td => td.id))
        {
          chl.DeleteAllOnSubmit(chl.Where(tc => tc.idTrend == trendId));
        }
        tbl.DeleteAllOnSubmit(trends);

        SubmitChanges();
      }
      catch (Exception e)
      {
        // Failures go to the exception policy instead of propagating, so the caller gets no error
        // back.
        LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(e);
      }
    }

    protected override object GetSubmitSyncObject()
    {
      return syncSubmitChanges;
    }
  }
}
