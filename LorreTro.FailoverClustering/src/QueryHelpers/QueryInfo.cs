using System;
using Microsoft.CSharp.RuntimeBinder;

namespace LorreTro.FailoverClustering.QueryHelpers
{
    /// <summary>
    /// Which cluster objects Cluster.Select gives. The condition reads the members of the kind of
    /// object it is written for (a group's GroupType, a resource's ResourceType); an object of
    /// another kind, or one missing what it reads, does not meet it. No condition: every object.
    /// </summary>
    internal class QueryInfo
    {
        public Func<dynamic, bool> WhereLambdaExpression { get; set; }

        internal bool Matches(object clusterObject)
        {
            if (WhereLambdaExpression == null)
                return true;
            try
            {
                return WhereLambdaExpression(clusterObject);
            }
            catch (RuntimeBinderException)
            {
                return false;
            }
        }
    }
}
