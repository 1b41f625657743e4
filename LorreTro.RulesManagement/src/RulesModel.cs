/*
 * Keeps rules per VM, each stored as a serialized string alongside its id, name, description and
 * priority columns. Adding or changing a rule first shifts the other rules' priorities to make
 * room. It then submits, renumbers the VM's rules 1..n in priority order, and submits again. When
 * applyNow is set, it finally sends an update message naming the VM and rule. Reads deserialize
 * the stored string, then overwrite the VM id, name, description and priority from the row's
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.RulesManagement
{
  public class RulesModel : ModelBase
  {
    /// <summary>
    /// A rule id that already exists goes to ChangeRule instead. A priority of -1 appends the rule:
    /// for a VM whose rules sit at 1, 2 and 3, GetVMLastPriority returns 3, so the new rule gets 4.
    /// </summary>
    public int AddRule(Guid vmId, Rule rule, int priority, bool applyNow)
    {
      Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} Add Rule with Id: {1} for VM with Id: {2}", NowToString(), rule.Id, vmId), "Diagnostic", TraceEventType.Verbose);
      var rec = GetDbRule(rule.Id);
      if (rec == null)
      {
        rec = new DbRule();
        rec.RuleId = rule.Id;
        rec.VMId = vmId;
        rec.Name = rule.Name;
        rec.Description = rule.Description;
        rec.RuleSerialized = rule.SerializeToString();
        // With an explicit priority p, the existing rules at p or above move up first, so the new
        // row can take p.
        if (priority != -1)
        {
          UpdatePrioirities(vmId, priority);
          rec.Priority = priority;
        }
        else
          rec.Priority = GetVMLastPriority(vmId) + 1;
        Table<DbRule> t = ctx.GetTable<DbRule>();
        t.InsertOnSubmit(rec);

        // Queries read the database, so the insert must be stored before AdjustPriorities can see
        // and renumber the new row.
        SubmitChanges();

        AdjustPriorities(vmId);

        SubmitChanges();

        Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} Rule with Id: {1} for VM with Id: {2} added to database", NowToString(), rec.RuleId, rec.VMId), "Diagnostic", TraceEventType.Verbose);

        if (applyNow)
          SendUpdateRulesNotification(rec.VMId, rec.RuleId);
      }
      else
        ChangeRule(rule, priority, applyNow);
      return rec.Priority;
    }

    public int ChangeRule(Rule rule, int priority, bool applyNow)
    {
      Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} Change Rule with Id: {1} for VM with Id: {2}", NowToString(), rule.Id, rule.VMId), "Diagnostic", TraceEventType.Verbose);
      var rec = GetDbRule(rule.Id);
      // An unknown id throws, because changing a rule needs its existing row.
      if (rec == null) throw new ArgumentException("Id");
      rec.Name = rule.Name;
      rec.Description = rule.Description;
      rec.RuleSerialized = rule.SerializeToString();
      // Example: with A=1, B=2 and C=3, moving C to 1 calls UpdatePrioirities(vm, 1, 3). That sets
      // A=2 and B=3 and skips C, which then takes 1.
      if (priority != -1 && rec.Priority != priority)
      {
        UpdatePrioirities(rec.VMId, priority, rec.Priority);
        rec.Priority = priority;
      }

      SubmitChanges();

      AdjustPriorities(rec.VMId);

      SubmitChanges();

      Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} Rule with Id: {1} for VM with Id: {2} changed in database", NowToString(), rec.RuleId, rec.VMId), "Diagnostic", TraceEventType.Verbose);

      if (applyNow)
        SendUpdateRulesNotification(rec.VMId, rec.RuleId);
      return rec.Priority;
    }

    public Rule GetRule(Guid ruleId)
    {
      var tbl = ctx.GetTable<DbRule>();
      var rulesQuery = tbl.Where(data => data.RuleId == ruleId);
      var firstRule = rulesQuery.AsEnumerable().FirstOrDefault();
      if (firstRule != null)
      {
        return DeserializeData(firstRule, firstRule.Priority);
      }
      return null;
    }

    public IEnumerable<Rule> GetRules()
    {
      return GetRules(Guid.Empty, Guid.Empty);
    }

    /// <summary>
    /// Guid.Empty in either argument turns off that filter, and both empty returns every VM's
    /// rules. The result is a deferred query that runs and deserializes each time it is enumerated.
    /// </summary>
    public IEnumerable<Rule> GetRules(Guid vmId, Guid ruleId)
    {
      var tbl = ctx.GetTable<DbRule>();
      var rulesQuery = vmId == Guid.Empty && ruleId == Guid.Empty ? tbl.OrderBy(data => data.Priority)
        : tbl.Where(data => (vmId != Guid.Empty ? data.VMId == vmId : true) &&
        (ruleId != Guid.Empty ? data.RuleId == ruleId : true)).OrderBy(data => data.Priority);
      return rulesQuery.Select(dbRule => DeserializeData(dbRule, dbRule.Priority));
    }

    /// <summary>
    /// Returns 0 for a VM with no rules, so a rule appended to an empty VM gets priority 1.
    /// </summary>
    public int GetVMLastPriority(Guid vmId)
    {
      var tbl = ctx.GetTable<DbRule>();
      var rulesQuery = tbl.Where(data => (data.VMId == vmId)).OrderByDescending(data => data.Priority);
      var firstRule = rulesQuery.AsEnumerable().FirstOrDefault();
      if (firstRule == null)
        return 0;
      return firstRule.Priority;
    }

    private static Rule DeserializeData(DbRule dbRule, int Priority)
    {
      Rule rule = Rule.Deserialize(dbRule.RuleSerialized);
      rule.VMId = dbRule.VMId;
      rule.Name = dbRule.Name;
      rule.Description = dbRule.Description;
      rule.Priority = Priority;
      return rule;
    }

    void UpdatePrioirities(Guid vmId, int Priority)
    {
      UpdatePrioirities(vmId, Priority, -1);
    }

    /// <summary>
    /// Moves rules at or above Priority to Priority+1, Priority+2 and so on, in order, skipping any
    /// row whose value equals excludePriority (-1 skips none). Example: Priority 2 over rows at 2,
    /// 3 and 5 gives 3, 4 and 5. The changes are only tracked here; the caller submits them.
    /// </summary>
    void UpdatePrioirities(Guid vmId, int Priority, int excludePriority)
    {
      var tbl = GetDbVMRules(vmId);
      var recs = tbl.Where(o => o.Priority >= Priority).OrderBy(o => o.Priority);
      int priority = 1;
      foreach (var rec in recs)
      {
        if (excludePriority == -1 || rec.Priority != excludePriority)
        {
          rec.Priority = Priority + priority++;
        }
      }
    }

    /// <summary>
    /// Rows are ordered by their stored priority and given 1, 2, 3 and so on. Because the query
    /// reads stored values, the callers submit before calling this method.
    /// </summary>
    void AdjustPriorities(Guid vmId)
    {
      var tbl = GetDbVMRules(vmId);
      var recs = tbl.OrderBy(o => o.Priority);
      int Priority = 1;
      foreach (var rec in recs)
      {
        rec.Priority = Priority++;
      }
    }

    internal IQueryable<DbRule> GetDbVMRules(Guid vmId)
    {
      var tbl = ctx.GetTable<DbRule>();
      var q = tbl.Where(data => data.VMId == vmId);
      return q;
    }

    /// <summary>
    /// Static, so every RulesModel instance returns this one object from GetSubmitSyncObject.
    /// </summary>
    static object syncSubmitChanges = new object();

    public void DeleteRule(Guid ruleId, bool applyNow)
    {
      var rec = GetDbRule(ruleId);
      // An unknown id only logs a warning and returns, with no submit and no notification. This
      // method does not renumber the rules that remain.
      if (rec == null)
      {
        Logger.Write(String.Format(CultureInfo.InvariantCulture, "Can't delete rule {0} because rule with guid specified was not found in database.", ruleId), "Diagnostic", TraceEventType.Warning);
        return;
      }
      Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} Delete Rule with Id: {1} for VM with Id: {2}", NowToString(), rec.RuleId, rec.VMId), "Diagnostic", TraceEventType.Verbose);
      Table<DbRule> t = ctx.GetTable<DbRule>();
      t.DeleteOnSubmit(rec);

      SubmitChanges();

      Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} Rule with Id: {1} for VM with Id: {2} deleted from database", NowToString(), rec.RuleId, rec.VMId), "Diagnostic", TraceEventType.Verbose);
      if (applyNow)
        SendUpdateRulesNotification(rec.VMId, rec.RuleId);
    }

    private DbRule GetDbRule(Guid ruleId)
    {
      var tbl = ctx.GetTable<DbRule>();
      var q = tbl.Where(data => data.RuleId == ruleId);
      // Returns the first matching row or null; the callers treat null as "not found".
      return q.AsEnumerable().FirstOrDefault();
    }

    static string NowToString()
    {
      // The timestamp uses a fixed en-US month/day/year pattern with milliseconds, whatever the
      // current culture is.
      return String.Format(CultureInfo.InvariantCulture, "Local time: \"{0}\".", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff",
        CultureInfo.CreateSpecificCulture("en-US")));
    }

    /// <summary>
    /// Needs no model instance. It sends a MsgUpdateRules message carrying the rule and VM ids
    /// through PipeHelper to a fixed channel name.
    /// </summary>
    public static void SendUpdateRulesNotification(Guid vmId, Guid ruleId)
    {
      PipeMessageData data = new PipeMessageData(PipeMessageData.TypeOfData.MsgUpdateRules);
      data.Id = ruleId;
      data.VMId = vmId;
      PipeHelper<PipeMessageData>.SendMessage("vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC",
        data);
      Logger.Write(String.Format(CultureInfo.InvariantCulture, "{0} After Send Update Rules Notification for VM with Id: {1}", NowToString(), vmId), "Diagnostic", TraceEventType.Verbose);
    }

    protected override object GetSubmitSyncObject()
    {
      return syncSubmitChanges;
    }
  }
}
