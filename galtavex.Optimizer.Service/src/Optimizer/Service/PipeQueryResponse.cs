using System;
using System.Reflection;
using log4net;
using LorreTro.Manager.Interfaces.Optimizer;
using Newtonsoft.Json;

namespace LorreTro.Optimizer.Service
{
    /// <summary>
    /// The reply to a PipeQuery, one JSON line: Success with the handler's data, Failed with the
    /// error's message, or NotRecognized for a request that is no query of a known action.
    /// </summary>
    public class PipeQueryResponse
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public QueryResult Result { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Runs the handler of the query's action (<paramref name="actions"/> indexed by ActionType).
        /// </summary>
        public static PipeQueryResponse ProcessQuery(PipeQuery query, Func<string, string>[] actions)
        {
            if (query == null || query.Action < 0 || (int)query.Action >= actions.Length)
                return CreateNotRecognizedReply();

            try
            {
                return new PipeQueryResponse { Result = QueryResult.Success, Data = actions[(int)query.Action](query.Data) };
            }
            catch (JsonException)
            {
                return CreateNotRecognizedReply();
            }
            catch (Exception ex)
            {
                Log.Warn($"Optimizer query '{query.Action}' failed", ex);
                return new PipeQueryResponse { Result = QueryResult.Failed, Data = ex.Message };
            }
        }

        public static PipeQueryResponse CreateNotRecognizedReply()
        {
            return new PipeQueryResponse { Result = QueryResult.NotRecognized };
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, PipeQuery.JsonSettings);
        }
    }
}
