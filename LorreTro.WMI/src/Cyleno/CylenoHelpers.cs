/*
 * Reads backup-server management objects over WMI and wraps each one in a typed model, working
 * either live through a ManagementScope or from a CylenoWmiCache. Both paths funnel into a private
 * generic GetObjects that builds each model by reflection. The live path passes the raw object to
 * the model's constructor, and the cache path passes the cache and the object. Other helpers check
 * that the backup service exists and is running, pick the newest session per job, and build or
 * parse relative paths of the form Class.InstanceUid="guid".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LorreTro.Helpers;
using log4net;

namespace LorreTro.WMI.Cyleno
{
     /// <summary>
     /// Static helpers that read backup-server management objects over WMI, either live through a
     /// ManagementScope or from a CylenoWmiCache.
     /// </summary>
     public static class CylenoHelpers
     {
          public static AutoCollection<ManagementObject, ManagementObjectCollection> GetCylenoServices(ManagementScope cimScope)
          {
               // The LIKE pattern with a trailing % matches every service whose Name starts with
               // Cyleno; the interpolated parts are constant strings.
               var mboc = WmiHelper.GetWmiObjectsQuery(cimScope, $"SELECT * FROM {"Win32_Service"} WHERE Name Like '{"Cyleno"}%'");
               return new AutoCollection<ManagementObject, ManagementObjectCollection>(mboc);
          }

          static ManagementObject GetCylenoService(ManagementScope cimScope, string serviceName)
          {
               // Backslashes are escaped before quotes so the name can sit inside the
               // single-quoted WQL literal; in the other order, the backslash added before each
               // quote would be doubled again. Example: a'b becomes a\'b.
               var escapedName = serviceName?.Replace("\\", "\\\\").Replace("'", "\\'");
               return WmiHelper.GetFirstOrDefaultWmiObject(cimScope, "Win32_Service",
                    $"{"Name"}='{escapedName}'");
          }

          public static CylenoBRServiceState GetCylenoBRServiceState(ManagementScope cimScope)
          {
               var cylenoSrvName = "CylenoBackupSvc";
               ManagementObject cylenoSrv = null;
               // The finally disposes the found service object on every path, including the
               // throws, so CylenoBRServiceState must copy what it needs in its constructor.
               try
               {
                    // The short service name is tried first and the longer name second; if neither
                    // exists, the exception names the second one.
                    cylenoSrv = GetCylenoService(cimScope, cylenoSrvName);
                    if (cylenoSrv == null)
                    {
                         cylenoSrvName = "Cyleno Backup and Replication Service";
                         cylenoSrv = GetCylenoService(cimScope, cylenoSrvName);
                         if (cylenoSrv == null) throw new InvalidOperationException($"{cylenoSrvName} does not exist");
                    }

                    // A service that exists but is in any state other than Running is rejected,
                    // and its state is included in the message.
                    var state = WmiService.GetState(cylenoSrv);
                    if (state != WmiService.ServiceState.Running)
                         throw new InvalidOperationException($"{cylenoSrvName} is not running. Service state: {state}");

                    return new CylenoBRServiceState(cylenoSrv);
               }
               finally
               {
                    cylenoSrv?.Dispose();
               }
          }

          public static Guid GetInstanceUid(ManagementObject mbo)
          {
               // A null or malformed InstanceUid value makes the Guid constructor throw.
               return new Guid(mbo.RetryTryGetPropertyValue<string>("InstanceUid"));
          }

          public static string GetInstanceUidString(string className, Guid instanceUid)
          {
               // Guid's default formatting is lowercase with hyphens, so this yields
               // Job.InstanceUid="1b4e28ba-2fa1-11d2-883f-0016d3cca427" for class Job; the two
               // parsers below read this form back.
               return $"{className}.{"InstanceUid"}=\"{instanceUid}\"";
          }

          public static string GetClassNameFromManPath(string relativePath)
          {
               if (string.IsNullOrEmpty(relativePath)) return null;
               // The class name is the text before the first dot, so Job.InstanceUid="x" gives
               // Job; a path with no dot gives null.
               var idx = relativePath.IndexOf(".", StringComparison.Ordinal);
               return idx < 0 ? null : relativePath.Substring(0, idx);
          }

          public static string GetInstanceUidFromManPath(string relativePath)
          {
               if (string.IsNullOrEmpty(relativePath)) return null;
               // Everything after the marker is taken and its surrounding quotes are trimmed, so
               // Job.InstanceUid="x" gives x; if the marker is missing, the result is null.
               var idx = relativePath.IndexOf(".InstanceUid=\"", StringComparison.Ordinal);
               return idx < 0
                    ? null
                    : relativePath.Substring(idx + ".InstanceUid=\"".Length).Trim(new[] {'"'});
          }

          public static List<VM> GetVM(ManagementScope cylenoBsScope)
          {
               return GetObjects<VM>(cylenoBsScope, "VM");
          }

          public static List<ProtectedVm> GetVmInBackup(ManagementScope cylenoBsScope)
          {
               // The VmInBackup class also holds entries that are not VMs; only entries whose IsVm
               // is true are kept.
               return GetObjects<ProtectedVm>(cylenoBsScope, "VmInBackup").Where(v => v.IsVm)
                    .ToList();
          }

          public static List<Repository> GetRepository(ManagementScope cylenoBsScope)
          {
               return GetObjects<Repository>(cylenoBsScope, "Repository");
          }

          public static List<HostSystem> GetHostSystem(ManagementScope cylenoBsScope)
          {
               return GetObjects<HostSystem>(cylenoBsScope, "HostSystem");
          }

          public static List<Backup> GetBackup(ManagementScope cylenoBsScope)
          {
               return GetObjects<Backup>(cylenoBsScope, "Backup");
          }

          public static List<Job> GetJob(ManagementScope cylenoBsScope)
          {
               return GetObjects<Job>(cylenoBsScope, "Job");
          }

          public static List<JobSession> GetJobSession(ManagementScope cylenoBsScope)
          {
               return GetObjects<JobSession>(cylenoBsScope, "JobSession");
          }

          /// <summary>
          /// Each T needs a public constructor taking the WMI object; otherwise Activator throws
          /// MissingMethodException.
          /// </summary>
          static List<T> GetObjects<T>(ManagementScope cylenoBsScope, string wmiClassName) where T : class
          {
               var result = new List<T>();
               using (var objCollection = WmiHelper.GetWmiObjects(cylenoBsScope, wmiClassName))
               {
                    // AddRange enumerates the lazy Select inside the using block, so every model
                    // is constructed before the collection is disposed.
                    result.AddRange(
                         objCollection.Cast<ManagementBaseObject>()
                              .Select(obj => (T) Activator.CreateInstance(typeof(T), obj)));
               }
               return result;
          }




          // New CylenoWmiCache functions

          public static List<ProtectedVm> GetVmInBackup(CylenoWmiCache cylenoCache)
          {
               return GetObjects<ProtectedVm>(cylenoCache, "VmInBackup").Where(v => v.IsVm)
                    .ToList();
          }

          public static List<Repository> GetRepository(CylenoWmiCache cylenoCache)
          {
               return GetObjects<Repository>(cylenoCache, "Repository");
          }

          public static List<JobSession> GetJobSession(CylenoWmiCache cylenoCache)
          {
               return GetObjects<JobSession>(cylenoCache, "JobSession");
          }
          public static List<HostSystem> GetHostSystem(CylenoWmiCache cylenoCache)
          {
               return GetObjects<HostSystem>(cylenoCache, "HostSystem");
          }

          public static List<Backup> GetBackup(CylenoWmiCache cylenoCache)
          {
               return GetObjects<Backup>(cylenoCache, "Backup");
          }

          public static List<Job> GetJob(CylenoWmiCache cylenoCache)
          {
               return GetObjects<Job>(cylenoCache, "Job");
          }

          /// <summary>
          /// The caller chooses both the model type and the WMI class, which lets
          /// GetLatestJobSessions read SbJobSession with its own type.
          /// </summary>
          public static List<T> GetJobSession<T>(CylenoWmiCache cylenoCache, string sessionClassName) where T : class
          {
               return GetObjects<T>(cylenoCache, sessionClassName);
          }

          /// <summary>
          /// Like the live overload, but each T needs a constructor taking the cache and then the
          /// object, so the model can resolve related objects through the cache.
          /// </summary>
          static List<T> GetObjects<T>(CylenoWmiCache cylenoCache, string wmiClassName) where T : class
          {
               var result = new List<T>();
               using (var objCollection = cylenoCache.GetObjectsFromCache(wmiClassName))
               {
                    result.AddRange(
                         objCollection.Select(obj => (T) Activator.CreateInstance(typeof(T), cylenoCache, obj)));
               }
               return result;
          }

          public static List<JobSessionBase> GetLatestJobSessions(CylenoWmiCache cylenoCache)
          {
               // Union removes duplicates by JobSessionBase's default equality, merging the two
               // session classes into one sequence.
               var sess = GetJobSession<JobSession>(cylenoCache, "JobSession").Cast<JobSessionBase>()
                    .Union(GetJobSession<SbJobSession>(cylenoCache, "SbJobSession"));
               // This query is deferred: each enumeration of list reads the cache and builds fresh
               // session objects, both in the foreach and inside every Average call.
               var list = sess
                    .OrderByDescending(j => j.StartTimeUtc);

               List<JobSessionBase> result = new List<JobSessionBase>();
               HashSet<Guid> jobIds = new HashSet<Guid>();
               // Sessions arrive newest first, so the first one seen for each job uid is that
               // job's latest session; sessions with no Job are skipped. Example: A(job1, 10:00),
               // B(job1, 09:00), C(job2, 08:00) gives A and C.
               foreach (var job in list)
               {
                    var j = job.Job;
                    if (j != null && !jobIds.Contains(j.InstanceUid))
                    {
                         jobIds.Add(j.InstanceUid);
                         result.Add(job);
                    }

               }
               foreach (var session in result)
               {
                    // The average covers every session whose JobUid matches, and Math.Round uses
                    // round-half-to-even. Example: durations of 90 s and 91 s average to 90.5,
                    // which gives 90 s.
                    session.AvgDuration = TimeSpan.FromSeconds(
                         Math.Round(list.Where(js => js.JobUid == session.Job.InstanceUid)
                                   .Average(js => js.Duration.TotalSeconds)));
               }
               return result;
          }
          /// <summary>
          /// Only the first relationship of the given class is used, and the object its Antecedent
          /// path points to is returned, or null if there is none. The relationship objects are
          /// disposed, and the caller owns the returned object.
          /// </summary>
          public static ManagementObject GetFirstParentObject(ManagementObject managementObject, string relationshipClassName)
          {
               using (var mboc = managementObject.GetRelationships(relationshipClassName))
               {
                    using (var mboRel = mboc.GetFirstOrDefault())
                    {
                         return mboRel != null ? GetAntecedentObject(mboRel) : null;
                    }
               }
          }




          public static ManagementObject GetAntecedentObject(ManagementObject managementObject)
          {
               // A new ManagementObject is built in the same scope from the Antecedent path
               // string.
               return WmiHelper.CreateManagementObject(managementObject.Scope,
                    managementObject.TryGetPropertyValue<string>("Antecedent"));
          }

          public static List<JobSession> GetLatestJobSessions(ManagementScope cylenoBsScope,
               string sessionClassName, string relationClassName)
          {
               using (var jobSessions = new AutoCollection<ManagementObject, ManagementObjectCollection>(
                    WmiHelper.GetWmiObjects(cylenoBsScope, sessionClassName)))
               {
                    // StartTimeUtc is parsed from the WMI datetime string, and sessions are sorted
                    // newest first so that the first session seen per job wins.
                    var groupedSessions = jobSessions.ToList()
                         .OrderByDescending(j => WmiHelper.GetManagementDateTime(j.TryGetPropertyValue<string>("StartTimeUtc")));

                    var latestJobSessions = new List<JobSession>();
                    // Jobs are identified by their exact Antecedent path string, so two spellings
                    // of the same job's path would count as separate jobs.
                    var jobArray = new HashSet<string>();

                    foreach (var obj in groupedSessions)
                    {
                         using (var mboc = obj.GetRelationships(relationClassName))
                         {
                              using (var relObj = mboc.GetFirstOrDefault())
                              {
                                   // Sessions with no relationship of relationClassName are
                                   // skipped.
                                   if (relObj == null)
                                   {
                                        continue;
                                   }

                                   var jobPath = relObj.TryGetPropertyValue<string>("Antecedent");
                                   if (!jobArray.Contains(jobPath))
                                   {
                                        jobArray.Add(jobPath);

                                        // The kept session is taken out of jobSessions before it
                                        // is wrapped in a JobSession.
                                        jobSessions.ExtractItem(obj);

                                        latestJobSessions.Add(new JobSession(obj));
                                   }
                              }
                         }
                    }

                    return latestJobSessions;
               }
          }
     }
}
