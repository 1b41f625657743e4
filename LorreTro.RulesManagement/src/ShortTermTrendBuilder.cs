/*
 * Maintains, for each computer and resource, a trend of utilization over time and predicts values
 * from it. Update takes a sample, creates one trend row per ResourceType the first time a computer
 * is seen, and folds the sample into ten named characteristic rows. Those rows hold weighted
 * least-squares sums for a long-term line, plus a short-term slope measured from a break point.
 * GetTrend loads the rows into a Trend, whose GetValue evaluates that model. New rows are only
 * queued on the MonitoringModel tables; this class never submits them.
 */
using System;
using System.Linq;

namespace LorreTro.RulesManagement
{
  public class ShortTermTrendBuilder
  {
    internal class Trend : ITrend
    {
      #region ITrend Implementation
      /// <summary>
      /// x is minutes since start. Up to short_x0 the result is long_a*x+long_b. Past short_x0 it
      /// is the line's value at short_x0 plus (x-short_x0)*short_m/short_n, and that slope counts
      /// as 0 when short_n is 0. Example: a=0.5, b=10, x0=20, m=30, n=10 and x=25 give 20+15=35.
      /// The result is then clamped to 0..100.
      /// </summary>
      public override double GetValue(DateTime argument)
      {
        if (sx2 == null || sx == null || sxy == null || sy == null || sw == null || start == DateTime.MinValue
          || short_x0 == null || long_a == null || long_b == null || short_m == null || short_n == null)
          throw new ArgumentNullException("Trend.GetValue has uninitialized parameters");
        double result = 0;
        double x = (double)(((TimeSpan)(argument - start)).TotalMilliseconds / DefaultArgumentFactor);
        result = x <= short_x0.Value ? long_a.Value * x + long_b.Value :
          long_a.Value * short_x0.Value + long_b.Value + (short_n.Value == 0 ? 0 : (x - short_x0.Value) * short_m.Value / short_n.Value);
        return Math.Max(Math.Min(result, 100), 0);
      }
      #endregion
      /// <summary>
      /// Each field holds the characteristic row stored under that same name, so assigning Value
      /// changes the tracked or pending row directly.
      /// </summary>
      public MonitoringTrendCharacteristic sx2;
      public MonitoringTrendCharacteristic sx;
      public MonitoringTrendCharacteristic sxy;
      public MonitoringTrendCharacteristic sy;
      public MonitoringTrendCharacteristic sw;
      public MonitoringTrendCharacteristic short_x0;
      public MonitoringTrendCharacteristic long_a;
      public MonitoringTrendCharacteristic long_b;
      public MonitoringTrendCharacteristic short_m;
      public MonitoringTrendCharacteristic short_n;
    }
    #region Constructors and Destructor
    public ShortTermTrendBuilder(MonitoringModel model)
    { this.model = model; }
    #endregion

    #region Public Members
    /// <summary>
    /// When the computer already has trends, each of its trend rows is updated. Otherwise one row
    /// per ResourceType value is queued, with dateStarted set to the sample time.
    /// </summary>
    public void Update(MonitoringData data)
    {
      var tbl = model.GetTable<MonitoringTrendData>();
      var q = tbl.Where(p => p.idComputer == data.ComputerId && p.trendType == typeId);
      bool bAdd = true;
      foreach (var trendData in q)
      {
        bAdd = false;
        UpdateTrendCharacteristics(data, trendData);
      }
      if (bAdd)
        foreach (int resourceType in Enum.GetValues(typeof(ResourceType)))
        {
          MonitoringTrendData trend = new MonitoringTrendData()
          {
            id = Guid.NewGuid(),
            idComputer = data.ComputerId,
            trendType = typeId,
            resourceType = resourceType,
            dateStarted = data.TimeStamp
          };
          tbl.InsertOnSubmit(trend);          
          UpdateTrendCharacteristics(data, trend);
        }
    }

    /// <summary>
    /// The number of milliseconds in one x unit, which makes trend x a count of minutes.
    /// </summary>
    public static long DefaultArgumentFactor { get { return 60000; } }

    #endregion

    #region Private Members
    private void UpdateTrendCharacteristics(MonitoringData data, MonitoringTrendData trend)
    {
      double value = 0;
      switch ((ResourceType)trend.resourceType)
      {
        case ResourceType.CPU: value = data.CpuUtilization; break;
        case ResourceType.RAM: value = data.MemoryUtilization; break;
        case ResourceType.HDD: value = data.StorageUtilization; break;
        case ResourceType.NET: value = data.NetworkUtilization; break;
      }      
      TimeSpan ts = data.TimeStamp - trend.dateUpdated;
      trend.dateUpdated = data.TimeStamp;
      TimeSpan tsFull = trend.dateUpdated - trend.dateStarted;
      // Each sample is weighted by the square of (whole days since the trend started + 1), so
      // later days count more: day 0 weighs 1 and day 2 weighs 9.
      double f = (tsFull.Days + 1) * (tsFull.Days + 1);
      double x = tsFull.TotalMilliseconds / DefaultArgumentFactor;
      Trend trendData = GetTrend(trend) as Trend;
      double a, b;
      // After a gap (a sample whole seconds older than the last one, or two whole hours or more
      // after it, days included) the long line is refitted from the weighted sums and the short
      // slope restarts at the current point.
      if (trendData.sx.Value != 0 && ((int)ts.TotalSeconds < 0 || (int)ts.TotalHours > 1))
      {
        // The sx check skips refitting while every sample so far sat at x=0, since sums built only
        // from those samples cannot fix a slope.
        a = 0;
        b = 0;
        // The solver's first output belongs to the sw/sy equation, which is the intercept. Passing
        // (b, a) therefore puts the intercept into long_b and the slope into long_a.
        LeastSquares.ResolveLinearSystem(ref b, ref a, trendData.sx2.Value, trendData.sx.Value, trendData.sw.Value,
          trendData.sxy.Value, trendData.sy.Value);
        trendData.short_x0.Value = x;
        trendData.long_a.Value = a;
        trendData.long_b.Value = b;
        trendData.short_m.Value = 0;
        trendData.short_n.Value = 0;
      }
      // x is 0 only for a sample at dateStarted. The line is then flat at that sample's value,
      // with the break point at 0.
      if (x == 0)
      {
        trendData.long_a.Value = 0;
        trendData.long_b.Value = value;
        trendData.short_x0.Value = 0;
      }
      // y is the long line's value at the break point. short_m and short_n build a least-squares
      // slope through that point, short_m/short_n. Example: with x0=10 and y=40, a sample of 46 at
      // x=12 adds 12 to short_m and 4 to short_n, giving a slope of 3.
      double y = trendData.long_b.Value + trendData.short_x0.Value * trendData.long_a.Value;
      trendData.short_m.Value += (value - y) * (x - trendData.short_x0.Value);
      trendData.short_n.Value += (x - trendData.short_x0.Value) * (x - trendData.short_x0.Value);
      // These are the weighted normal-equation sums for the long line, which the solver reads on
      // the next gap.
      trendData.sw.Value += f;
      trendData.sx.Value += f * x;
      trendData.sx2.Value += f * x * x;
      trendData.sxy.Value += f * x * value;
      trendData.sy.Value += f * value;
    }

    public ITrend GetTrend(Guid idComputer, ResourceType resourceType)
    {
      var tbl = model.GetTable<MonitoringTrendData>();
      var td = tbl.Where(p => p.idComputer == idComputer && p.resourceType == (int)resourceType && p.trendType == typeId).AsEnumerable().FirstOrDefault();
      // Returns null when the computer has no trend row for that resource.
      return td == null ? null : GetTrend(td);
    }

    /// <summary>
    /// Rows are matched to fields by Name. Only when the trend has no characteristic rows at all
    /// are all ten created at zero and queued. If just some names are stored, the rest stay null
    /// and GetValue throws.
    /// </summary>
    internal ITrend GetTrend(MonitoringTrendData trend)
    {
      Trend trendData = new Trend();
      trendData.start = trend.dateStarted;
      var tbl = model.GetTable<MonitoringTrendCharacteristic>();
      var q = tbl.Where(ch => ch.idTrend == trend.id);
      bool bAdd = true;
      foreach (var ch in q)
      {
        bAdd = false;
        switch (ch.Name)
        {
          case "sx2": trendData.sx2 = ch; break;
          case "sx": trendData.sx = ch; break;
          case "sxy": trendData.sxy = ch; break;
          case "sy": trendData.sy = ch; break;
          case "sw": trendData.sw = ch; break;
          case "short_x0": trendData.short_x0 = ch; break;
          case "long_a": trendData.long_a = ch; break;
          case "long_b": trendData.long_b = ch; break;
          case "short_m": trendData.short_m = ch; break;
          case "short_n": trendData.short_n = ch; break;
        }
      }
      
      if (bAdd)
      {
        trendData.sx2 = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "sx2",
          Value = 0
        };
        trendData.sx = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "sx",
          Value = 0
        };
        trendData.sxy = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "sxy",
          Value = 0
        };
        trendData.sy = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "sy",
          Value = 0
        };
        trendData.sw = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "sw",
          Value = 0
        };
        trendData.short_x0 = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "short_x0",
          Value = 0
        };
        trendData.long_a = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "long_a",
          Value = 0
        };
        trendData.long_b = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "long_b",
          Value = 0
        };
        trendData.short_m = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "short_m",
          Value = 0
        };
        trendData.short_n = new MonitoringTrendCharacteristic()
        {
          id = Guid.NewGuid(),
          idTrend = trend.id,
          Name = "short_n",
          Value = 0
        };
        tbl.InsertAllOnSubmit(new[]{trendData.sx2, trendData.sx, trendData.sy, trendData.sxy, trendData.sw,
          trendData.short_x0, trendData.long_a, trendData.long_b, trendData.short_m, trendData.short_n});
      }
      return trendData;
    }

    #endregion

    #region Variables
    /// <summary>
    /// Every trend row this class creates or reads carries trendType 1.
    /// </summary>
    const int typeId = 1;
    MonitoringModel model;
    #endregion
  }
}
