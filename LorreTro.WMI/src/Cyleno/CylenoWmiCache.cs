using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.WMI.Cyleno;
using log4net;

namespace LorreTro.WMI.Cyleno
{
#if CODE_ANALYSIS
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
#endif
	public class CylenoWmiCache : IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	    private static readonly string[] DefaultCacheCylenoWmiClassNames =  
            {
                "VM",
                "Job",
                "JobSession",
                "JobToJobSession",
		        "SbJob",
		        "SbJobSession",
		        "SbJobToSbJobSession",
		        "HostSystem",
                "HostToChildHost",
                "Backup",
                "VmInBackupToVm",
                "VmInBackup",
                "BackupToVmInBackup",
                "VmToHost",
				"Repository",
				"RepositoryToBackup"
            };

		#region private data

		private WmiManagementEventWatcher _watcher;
		private readonly object _syncCache = new object();
		private readonly Dictionary<string, Dictionary<Guid, ManagementObject>> _cacheObjects = new Dictionary<string, Dictionary<Guid, ManagementObject>>();
		private readonly Dictionary<string, Dictionary<string, List<string>>> _relationObjects = new Dictionary<string, Dictionary<string, List<string>>>();
		private readonly Dictionary<string, Dictionary<string, List<string>>> _backRelationObjects = new Dictionary<string, Dictionary<string, List<string>>>();

		#endregion

		#region Ctors

		public CylenoWmiCache(ManagementScope cimScope)
		{
			var backupService = CylenoHelpers.GetCylenoBRServiceState(cimScope);
			Log.InfoFormat("Cyleno Backup and Replication version: {0} running on '{1}'", backupService.Version, cimScope.GetServer());
			Scope = cimScope.GetScope(WmiConnectionType.CylenoBs);
			BackupServerName = backupService.Name;
		}
		#endregion

		#region public properties

		public ManagementScope Scope { get; }
		public string BackupServerName { get; }

		#endregion

		public event CylenoCacheClassChanged WmiClassChanged;

		#region private methods
		

		private void WmiDataUpdated(object sender, NewEventArrivedEventArgs eventArgs)
		{
			try
			{
				using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
				using (var mo = wmiChangeInfo.TargetInstance)
				{
					var className = mo.GetWmiClassName();
					var relPath = mo.GetRelativePath();
					if (!IsOurClassName(className))
						return;
					if (WmiOperation.Deletion == wmiChangeInfo.Operation)
						RemoveFromCache(className, mo);
					else
					{
						using (var newMo = eventArgs.Scope.CreateManagementObject(mo.GetRelativePath()))
						{
							if (IsRelationClassProperties(newMo.Properties) && WmiOperation.Modification == wmiChangeInfo.Operation)
								throw new InvalidOperationException("Modification operation for relation class is not supported");

							UpdateCache(className, (ManagementObject) newMo.Clone());
						}
					}

					var wmiClassChanged = WmiClassChanged;
					var wmiOperation = wmiChangeInfo.Operation;
					if (wmiClassChanged != null) Task.Run(() => wmiClassChanged(this, new CylenoWmiCacheEventArgs(className, wmiOperation, relPath)));
				}

			}
			catch (Exception ex)
			{
				if (ex is InvalidOperationException || ex is ManagementException)
					Log.WarnFormat("{0}: {1}", "CylenoWmiCache WmiDataUpdated error", ex.GetDetailedErrorMessage());
				else
					Log.Error("CylenoWmiCache WmiDataUpdated error", ex);
			}
		}

		private bool IsOurClassName(string wmiClassName)
		{
			lock (_syncCache)
				return _cacheObjects.Keys.Contains(wmiClassName) || _relationObjects.Keys.Contains(wmiClassName);
		}

		private void RemoveFromCache(string className, ManagementBaseObject mo)
		{
			lock(_syncCache)
			if (IsRelationClassProperties(mo.Properties))
			{
				var antecedent = mo.TryGetPropertyValue<string>("Antecedent", false);
				var dependent = mo.TryGetPropertyValue<string>("Dependent", false);
				RemoveRelationObject(className, antecedent, dependent);
			}
			else
			{
				var instanceUid = new Guid(mo.TryGetPropertyValue<string>("InstanceUid", false));
				if (_cacheObjects[className].ContainsKey(instanceUid))
					_cacheObjects[className].Remove(instanceUid);
			}
		}

		private void UpdateCache(string className, ManagementObject mo)
		{
			lock(_syncCache)
			if (IsRelationClassProperties(mo.Properties))
			{
				var antecedent = mo.TryGetPropertyValue<string>("Antecedent", false);
				var dependent = mo.TryGetPropertyValue<string>("Dependent", false);
				AddRelationObject(className, antecedent, dependent);
			}
			else
			{
				var instanceUid = mo.GetInstanceUid();
				lock (_syncCache)
				{
					try
					{
						if (_cacheObjects.ContainsKey(className))
						{
							if (_cacheObjects[className].ContainsKey(instanceUid))
							{
								var removedMo = _cacheObjects[className][instanceUid];
								removedMo.Dispose();
							}
							_cacheObjects[className][instanceUid] = mo;
						}
					}
					catch (Exception ex)
					{
						throw new InvalidOperationException(
							$"Error occured during update WMI class '{className}' and instanceUid: '{instanceUid}'", ex);
					}
				}
			}    
		}

		private void AddRelationObject(string className, string antecedent, string dependent) {
		    List<string> list;
            lock (_syncCache)
			{
				//One to many relation
				if (!_relationObjects[className].TryGetValue(antecedent, out list))
				    _relationObjects[className][antecedent] = list = new List<string>();
			    list.Add(dependent);

                //Many to one back relation
                if (!_backRelationObjects[className].TryGetValue(dependent, out list))
                    _backRelationObjects[className][dependent] = list = new List<string>();
			    list.Add(antecedent);
			}
		}

		private void RemoveRelationObject(string className, string antecedent, string dependent)
		{
            List<string> list;
            lock (_syncCache)
            {
                if (!_relationObjects[className].TryGetValue(antecedent, out list)) 
                    return;
                list.Remove(dependent);

                if (!_backRelationObjects[className].TryGetValue(dependent, out list)) 
                    return;
                list.Remove(antecedent);
            }
        }

        private static bool IsRelationClassProperties(PropertyDataCollection propData) {
            return propData.Cast<PropertyData>().All(p => String.Compare(p.Name, "InstanceUid", StringComparison.OrdinalIgnoreCase) != 0);
        }

		private void RestartWatcher(bool clearCache)
		{
            lock (_syncCache)
			{
				if (clearCache)
					StopWatcherAndClearCache();

				var query = string.Empty;
                var classNames = _cacheObjects.Keys.Union(_relationObjects.Keys);
			    foreach (var className in classNames)
				{
					if (!string.IsNullOrEmpty(query))
						query += " OR ";
					query += $"(TargetInstance ISA '{className}')";
				}

				_watcher?.Dispose();
				_watcher = new WmiManagementEventWatcher(Scope, new WqlEventQuery(
							 "__InstanceOperationEvent",
							 new TimeSpan(0, 0, 0, 1),
							 query));
				_watcher.EventArrived += WmiDataUpdated;
				_watcher.Start();	
			}
		}

		public void FillCache(ICollection<string> cacheCylenoClassNames = null)
		{
			var classNames = cacheCylenoClassNames ?? DefaultCacheCylenoWmiClassNames;
			lock (_syncCache)
			{
			    foreach (var cylenoClassName in classNames)
			    {
			        try
			        {
			            using (var mgmtClass = Scope.CreateManagementClass(cylenoClassName))
			            {
			                if (IsRelationClassProperties(mgmtClass.Properties))
			                {
			                    FillRelationCache(cylenoClassName);
			                    continue;
			                }
			            }
			            DisposeCachedObjects(cylenoClassName);
			            _cacheObjects[cylenoClassName] = new Dictionary<Guid, ManagementObject>();
			            using (var mos = Scope.GetWmiObjects(cylenoClassName))
			            {
			                var cacheDict = _cacheObjects[cylenoClassName];
			                foreach (ManagementObject mo in mos)
			                {
			                    var instanceUid = mo.GetInstanceUid();
			                    cacheDict[instanceUid] = mo;
			                }
			            }
			        }
			        catch (Exception ex)
			        {
			            Log.ErrorFormat(
			                "Can not fill cache for Cyleno WMI class name: '{0}' on scope: {1}. Error: {2}",
			                cylenoClassName, Scope.GetScopeInfo(), ex.Message);
			        }
			    }
                RestartWatcher(false);
            }
        }

        private void FillRelationCache(string cylenoClassName) {
            _relationObjects[cylenoClassName] = new Dictionary<string, List<string>>();
            _backRelationObjects[cylenoClassName] = new Dictionary<string, List<string>>();
		    using (var mos = Scope.GetWmiObjects(cylenoClassName)) {
                foreach (ManagementObject mo in mos)
                    using (mo) {
                        var antecedent = mo.TryGetPropertyValue<string>("Antecedent", false);
                        var dependent = mo.TryGetPropertyValue<string>("Dependent", false);
                        AddRelationObject(cylenoClassName, antecedent, dependent);
                    }
            }
        }

        private static void WarnAboutNonExistingClassNameInCache(string cylenoClassName) {
            Log.WarnFormat("Cyleno WMI cache does not contain class: '{0}'", cylenoClassName);
        }

        public ManagementObject GetFromCache(string cylenoClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                if (_cacheObjects.ContainsKey(cylenoClassName))
                {
                    ManagementObject mo;
                    if (_cacheObjects[cylenoClassName].TryGetValue(instanceUid, out mo))
                        return mo.CloneObject();
                }
                else
                {
                    WarnAboutNonExistingClassNameInCache(cylenoClassName);
                    return null;
                }
            }
            return null;
        }

        private ManagementObject GetFromCache(string relPath)
        {
            if (String.IsNullOrEmpty(relPath))
                return null;

            lock (_syncCache)
            {
                var cylenoClassName = relPath.GetClassNameFromManPath();
                if (_cacheObjects.ContainsKey(cylenoClassName))
                {
                   ManagementObject mo;
                    if (_cacheObjects[relPath.GetClassNameFromManPath()].TryGetValue(new Guid(relPath.GetInstanceUidFromManPath()),out mo))
                        return mo.CloneObject();
                }
                else
                {
                    WarnAboutNonExistingClassNameInCache(cylenoClassName);
                    return null;
                }
            }
            return null;
        }

        public T GetFromCache<T>(string relPath)
        {
            using (var mo = GetFromCache(relPath))
            {
                if (mo != null)    
                    return (T)Activator.CreateInstance(typeof(T), this, mo);
            }
            return default(T);
        }

        public AutoCollection<ManagementObject, List<ManagementObject>> GetObjectsFromCache(string cylenoClassName)
        {
            lock (_syncCache)
            {
                if (!_cacheObjects.ContainsKey(cylenoClassName))
                {
                    WarnAboutNonExistingClassNameInCache(cylenoClassName);
                    return new AutoCollection<ManagementObject, List<ManagementObject>>(new List<ManagementObject>());
                }
                return new AutoCollection<ManagementObject, List<ManagementObject>>(_cacheObjects[cylenoClassName].Values.ToList());
            }
        }

        public AutoCollection<ManagementObject, List<ManagementObject>> GetRelatedObjectsFromCache(string cylenoRelathionshipClassName, string cylenoSourceClassName, Guid instanceUid)
        {
            return GetCacheObjectsFromValues(GetRelatedValuesFromCache(cylenoRelathionshipClassName, cylenoSourceClassName, instanceUid));
        }

        public List<T> GetRelatedObjectsFromCache<T>(string cylenoRelathionshipClassName, string cylenoSourceClassName, Guid instanceUid)
        {
            return GetRelatedValuesFromCache(cylenoRelathionshipClassName, cylenoSourceClassName, instanceUid).Select(GetFromCache<T>).Where(keyObj => keyObj != null).ToList();
        }

        private IEnumerable<string> GetRelatedValuesFromCache(string cylenoRelathionshipClassName, string cylenoSourceClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                if (!_relationObjects.ContainsKey(cylenoRelathionshipClassName))
                {
                    WarnAboutNonExistingClassNameInCache(cylenoRelathionshipClassName);
                    return new List<string>();
                }
                List<string> list;
                _relationObjects[cylenoRelathionshipClassName].TryGetValue(
                    CylenoHelpers.GetInstanceUidString(cylenoSourceClassName, instanceUid),
                    out list);
                return list ?? new List<string>();
            }
        }

        public string GetFirstAntecedentKeyFromCache(string cylenoRelathionshipClassName, string cylenoSourceClassName,
            Guid instanceUid)
        {
            lock (_syncCache)
            {
                return
                    GetAntecedentValuesFromCache(cylenoRelathionshipClassName, cylenoSourceClassName, instanceUid)
                        .FirstOrDefault();
            }
        }

        public ManagementObject GetFirstRelatedFromCache(string cylenoRelathionshipClassName, string cylenoSourceClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                var key = GetRelatedValuesFromCache(cylenoRelathionshipClassName, cylenoSourceClassName, instanceUid).FirstOrDefault();
                return GetFromCache(key);
            }
        }

        public T GetFirstRelatedFromCache<T>(string cylenoRelathionshipClassName, string cylenoSourceClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                var key = GetRelatedValuesFromCache(cylenoRelathionshipClassName, cylenoSourceClassName, instanceUid).FirstOrDefault();
                return GetFromCache<T>(key);
            }
        }

        public AutoCollection<ManagementObject, List<ManagementObject>> GetAntecedentObjectsFromCache(string cylenoRelathionshipClassName, string cylenoSourceClassName, Guid instanceUid)
        {
            return GetCacheObjectsFromValues(GetAntecedentValuesFromCache(cylenoRelathionshipClassName, cylenoSourceClassName, instanceUid));
        }

        private AutoCollection<ManagementObject, List<ManagementObject>> GetCacheObjectsFromValues(IEnumerable<string> values)
        {
            lock (_syncCache)
            {
                var objList = values.Select(GetFromCache).Where(v => v != null).ToList();
                return new AutoCollection<ManagementObject, List<ManagementObject>>(objList);
            }
        }

        private IEnumerable<string> GetAntecedentValuesFromCache(string cylenoRelathionshipClassName, string cylenoClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                if (!_backRelationObjects.ContainsKey(cylenoRelathionshipClassName))
                {
                    WarnAboutNonExistingClassNameInCache(cylenoRelathionshipClassName);
                    return new List<string>();
                }
                List<string> list;
                _backRelationObjects[cylenoRelathionshipClassName].TryGetValue(
                    CylenoHelpers.GetInstanceUidString(cylenoClassName, instanceUid),
                    out list);
                return list ?? new List<string>();
            }
        }

        public ManagementObject GetFirstAntecedentFromCache(string cylenoRelathionshipClassName, string cylenoClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                var key = GetAntecedentValuesFromCache(cylenoRelathionshipClassName, cylenoClassName, instanceUid).FirstOrDefault();
                return GetFromCache(key);
            }
        }

        public T GetFirstAntecedentFromCache<T>(string cylenoRelathionshipClassName, string cylenoClassName, Guid instanceUid)
        {
            lock (_syncCache)
            {
                var key = GetAntecedentValuesFromCache(cylenoRelathionshipClassName, cylenoClassName, instanceUid).FirstOrDefault();
				return String.IsNullOrEmpty(key) ? default(T) : GetFromCache<T>(key);
            }
        }

		private void DisposeCachedObjects(string cylenoClassName)
		{
			if (!_cacheObjects.ContainsKey(cylenoClassName))
				return;
			
			foreach (var value in _cacheObjects[cylenoClassName].Values)
				value.Dispose();
		}

		private void StopWatcherAndClearCache()
		{
			lock (_syncCache)
			{
				if (_watcher != null)
				{
					_watcher.Dispose();
					_watcher = null;
				}
				foreach (var mo in _cacheObjects.Values.SelectMany(cacheDict => cacheDict.Values))
					mo.Dispose();

				_cacheObjects.Clear();
			    _relationObjects.Clear();
			    _backRelationObjects.Clear();
			}
		}
		#endregion

		#region IDisposable implementation

		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		public void Dispose()
		{
			StopWatcherAndClearCache();
		}
		#endregion
	}
    public class VM
    {
        public CylenoWmiCache Cache { get; }

        public VM(ManagementObject vm)
        {
            InstanceUid = vm.GetInstanceUid();
            Name = vm.RetryTryGetPropertyValue<string>("Name", false);
            HierarchyRef = vm.RetryTryGetPropertyValue<string>("HierarchyRef", false);
            HierarchyRootName = vm.RetryTryGetPropertyValue<string>("HierarchyRootName", true);
            Platform = vm.RetryTryGetPropertyValue<string>("Platform", false);
            Usn = vm.RetryTryGetPropertyValue<string>("Usn", false);
        }

        public VM(CylenoWmiCache cache, ManagementObject vm) : this(vm)
        {
            Cache = cache;
        }

        public Guid InstanceUid { get; }

        public string Name { get; }

        public string HierarchyRef { get; }

        public string HierarchyRootName { get; }

        public string Platform { get; }

        public string Usn { get; }

        public Guid VmId
        {
            get
            {
                Guid result;
                Guid.TryParse(HierarchyRef, out result);
                return result;
            }
        }
    }
}
