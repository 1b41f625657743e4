/*
 * Keeps a registry of live ClusterList collections through weak references and passes add, change
 * and remove notifications for cluster objects to each registered list whose element type matches.
 * A ReaderWriterLockSlim guards the registry. Registration, removal, pruning and disposal take the
 * write lock, while the notification methods hold the read lock for their whole walk over the
 * registry. Each notification builds a public object bound to the target list's cluster. If the
 * list has a filter and the object's lightweight data is not fully loaded, it starts a reload.
 * Otherwise it applies the filter to decide whether to add, replace, change or remove the object.
 * Collect drops dead entries, and optionally those of one cluster, then trims the remaining lists.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.QueryHelpers;
using LorreTro.FailoverClustering.Interfaces;
using LorreTro.FailoverClustering.ClusterHelpers;

namespace LorreTro.FailoverClustering.ClusterHelpers
{
    // ReSharper disable once InconsistentNaming
    internal class RealtimeCollections : IDisposable
    {
        /// <summary>
        /// Weak references mean registration alone does not keep a list alive. An entry whose
        /// target has been collected stays here until Remove or Collect prunes it.
        /// </summary>
        private readonly List<WeakReferenceEx> _filters = new List<WeakReferenceEx>();
        /// <summary>
        /// With NoRecursion, if code reached from a notification (AddInternal, ChangedInternal and
        /// so on) re-entered this lock on the same thread, it would throw LockRecursionException
        /// rather than nest.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockObject = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion );

        /// <summary>
        /// The lists are copied under the write lock but disposed after it is released. That way a
        /// list's own disposal never runs while this thread holds the lock.
        /// </summary>
        public void Dispose()
        {
            // The using statement disposes the lock itself after the registry is cleared, so no
            // other method here can be called after Dispose.
            using (_lockObject)
            {
                _lockObject.EnterWriteLock();
                WeakReferenceEx[] filters;
                try
                {
                    filters = _filters.ToArray();
                }
                finally
                {
                    _lockObject.ExitWriteLock();
                }

                foreach (var weakReference in filters)
                {
                    // A target that has already been collected reads as null and is skipped.
                    var s = (IClusterList)weakReference.Target;
                    if (s == null) continue;
                    s.Dispose();
                }

                _lockObject.EnterWriteLock();
                try
                {
                    _filters.Clear();
                }
                finally
                {
                    _lockObject.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// The finalizer only disposes the lock; registered lists are left to their own lifetimes.
        /// </summary>
        ~RealtimeCollections()
        {
            _lockObject.Dispose();
        }

        /// <summary>
        /// Registration is not deduplicated. Adding the same list twice stores two entries, and
        /// notifications reach it twice until Remove drops both.
        /// </summary>
        public void Add<T>(ClusterList<T> collection) where T : ClusterObject
        {
            _lockObject.EnterWriteLock();
            try
            {
                _filters.Add(new WeakReferenceEx(collection));
            }
            finally
            {
                _lockObject.ExitWriteLock();
            }
        }

        public void Remove<T>(ClusterList<T> collection) where T : ClusterObject
        {
            _lockObject.EnterWriteLock();
            try
            {
                // Walking backwards keeps RemoveAt from shifting entries not yet visited. Each
                // entry for this list is removed, duplicates included, along with any entry whose
                // target has died.
                for (int i = _filters.Count - 1; i >= 0; i--)
                {
                    WeakReferenceEx weakReference = _filters[i];
                    if (weakReference.Target == collection || weakReference.Target == null)
                    {
                        object unused = weakReference.Target;
                        _filters.RemoveAt(i);
                    }
                }
            }
            finally
            {
                _lockObject.ExitWriteLock();
            }
        }


        /// <summary>
        /// Handles a new or replaced object. Each list of TType gets its own public object created
        /// for that list's Cluster, and the object is then either reloaded or filtered and inserted
        /// according to rtcOperation.
        /// </summary>
        internal void Add<TType>(IClusterObject<TType> privateClusterObject, RTCOperation rtcOperation) where TType : ClusterObject
        {
            _lockObject.EnterReadLock();

            try
            {
                foreach (var weakReference in _filters)
                {
                    object target = weakReference.Target;
                    // The check compares the list's first generic argument with TType, which is
                    // what makes the cast to ClusterList<TType> below hold.
                    if (target != null && target.GetType().GetGenericArguments()[0] == typeof(TType))
                    {
                        ClusterList<TType> clusterCollection = ((ClusterList<TType>)target);
                        Delegate lambdaExpression = clusterCollection.QueryInfo.WhereLambdaExpressionFx;
                        TType publicObject = privateClusterObject.Create(clusterCollection.Cluster);

                        // The object is reloaded instead of inserted when not all LightWeight bits
                        // are set. For example, if LightWeight spanned two bits and only one were
                        // loaded, the AND would yield just that bit, which differs from
                        // LightWeight.
                        if (lambdaExpression != null && ((privateClusterObject.LoadedSelection & (int)ClusterObjectType.Selection.LightWeight) != (int)ClusterObjectType.Selection.LightWeight))
                        {
                            //Recalc object data
                            publicObject.LoadAsync();
                        }
                        else
                        {
                            if (lambdaExpression != null)
                            {
                                // A filter returning false skips only this list; the loop carries
                                // on with the next registered list.
                                if ((bool)lambdaExpression.DynamicInvoke(publicObject) == false)
                                {
                                    continue;
                                }
                            }
                            //Add object
                            if (rtcOperation == RTCOperation.Add) clusterCollection.AddInternal(publicObject);
                            else clusterCollection.ReplaceInternal(publicObject);
                        }
                    }
                }
            }
            finally
            {
                _lockObject.ExitReadLock();
            }
        }

        internal void Change<TType>(IClusterObject<TType> privateClusterObject, string propertyName) where TType : ClusterObject
        {
            // Dispatches on ProxyType to a closed generic call. A ProxyType other than these five
            // produces no notification at all.
            if (privateClusterObject.ProxyType == typeof(ClusterGroup)) ChangePrivate((IClusterObject<ClusterGroup>)privateClusterObject, propertyName);
            else if (privateClusterObject.ProxyType == typeof(ClusterResource)) ChangePrivate((IClusterObject<ClusterResource>)privateClusterObject, propertyName);
            else if (privateClusterObject.ProxyType == typeof(ClusterNode)) ChangePrivate((IClusterObject<ClusterNode>)privateClusterObject, propertyName);
            else if (privateClusterObject.ProxyType == typeof(ClusterResourceType)) ChangePrivate((IClusterObject<ClusterResourceType>)privateClusterObject, propertyName);
            else if (privateClusterObject.ProxyType == typeof(Cluster)) ChangePrivate((IClusterObject<Cluster>)privateClusterObject, propertyName);
        }


        /// <summary>
        /// Looks up the object by Id in each matching list. If it is absent, a fresh public object
        /// is created and flagged, so the filter result below can tell insertion apart from update.
        /// </summary>
        private void ChangePrivate<T>(IClusterObject<T> privateClusterObject, string propertyName) where T : ClusterObject
        {
            _lockObject.EnterReadLock();
            try
            {
                foreach (var weakReference in _filters)
                {
                    object target = weakReference.Target;
                    // Lists are matched against ProxyType, not T. The cast below assumes the two
                    // agree.
                    if (target != null && target.GetType().GetGenericArguments()[0] == privateClusterObject.ProxyType)
                    {
                        ClusterList<T> clusterCollection = ((ClusterList<T>)target);
                        Delegate lambdaExpression = clusterCollection.QueryInfo.WhereLambdaExpressionFx;

                        T publicObject;
                        bool create = false;
                        if (!clusterCollection.TryGetValue(privateClusterObject.Id, out publicObject))
                        {
                            publicObject = privateClusterObject.Create(clusterCollection.Cluster);
                            create = true;
                        }

                        if (lambdaExpression != null && ((privateClusterObject.LoadedSelection & (int)ClusterObjectType.Selection.LightWeight) != (int)ClusterObjectType.Selection.LightWeight))
                        {
                            //Recalc object data
                            publicObject.LoadAsync();
                            // The break leaves the foreach, so registered lists after this one are
                            // not visited for this change.
                            break;
                        }

                        bool expressionResult = false;
                        try
                        {
                            if (lambdaExpression != null) expressionResult = (bool)lambdaExpression.DynamicInvoke(publicObject);
                        }
                        catch (Exception e)
                        {
                            // A throwing filter is logged, and the break likewise ends the walk
                            // over the remaining lists.
                            ClusterLog.LogException(e);
                            break;
                        }


                        // Outcomes: filter false on an existing entry removes it; filter false on
                        // a newly created object drops it; no filter or filter true adds a new
                        // object or raises ChangedInternal with propertyName for an existing one.
                        if (lambdaExpression != null && expressionResult == false)
                        {
                            if (!create) clusterCollection.RemoveInternal(publicObject);
                        }
                        else
                        {
                            if (create)
                            {
                                //Add object
                                clusterCollection.AddInternal(publicObject);
                            }
                            else
                            {
                                //Change object
                                clusterCollection.ChangedInternal(publicObject, propertyName);
                            }
                        }
                    }
                }
            }
            finally
            {
                _lockObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Removes the Id from every list of TType without consulting any filter. This applies
        /// whether or not the object was ever in a given list.
        /// </summary>
        internal void Remove<TType>(ClusterObject privateClusterObject) where TType : ClusterObject
        {
            _lockObject.EnterReadLock();
            try
            {
                foreach (var weakReference in _filters)
                {
                    object target = weakReference.Target;
                    if (target != null && target.GetType().GetGenericArguments()[0] == typeof(TType))
                    {
                        ((ClusterList<TType>)target).RemoveInternal(privateClusterObject.Id);
                    }
                }
            }
            finally
            {
                _lockObject.ExitReadLock();
            }
        }

        /// <summary>
        /// With no cluster, only dead entries are dropped and live lists are trimmed. With a
        /// cluster, lists whose Cluster.Id matches are also unregistered, though not disposed.
        /// </summary>
        internal void Collect(Cluster cluster = null)
        {
            var toRemove = new List<WeakReferenceEx>();
            _lockObject.EnterWriteLock();
            try
            {
                foreach (var weakReference in _filters)
                {
                    var item = (IClusterList)weakReference.Target;

                    if (item == null)
                        toRemove.Add(weakReference);
                    else if (cluster != null && item.Cluster.Id == cluster.Id )
                        toRemove.Add(weakReference);
                    else
                        item.TrimExcess();
                }
                // Removal waits for a second pass because changing _filters inside the foreach
                // above would throw InvalidOperationException.
                foreach (var weakReference in toRemove)
                    _filters.Remove(weakReference);
            }
            finally
            {
                _lockObject.ExitWriteLock();
            }
        }
    }
}
