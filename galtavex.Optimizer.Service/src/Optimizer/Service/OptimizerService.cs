/*
 * Windows service hosting the main command pipe. Its constructor builds an InOut NamedPipeServer
 * whose callback turns each line into a PipeQuery, runs it through PipeQueryResponse.ProcessQuery
 * with the Actions table and returns the serialized reply. StartServer configures Processing
 * before opening the pipe, and StopServer closes the pipe before stopping monitoring.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using LorreTro.Manager.Tools;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Interfaces;
using log4net;
using MethodBase = System.Reflection.MethodBase;

using Newtonsoft.Json;

namespace LorreTro.Optimizer.Service
{        
    public class OptimizerService : ServiceBase
    {
        /// <summary>
        /// This table is passed to every ProcessQuery call; which handler a query runs is decided
        /// there.
        /// </summary>
        private static readonly Func<string, string>[] Actions = new Func<string, string>[]
        {
            Processing.SetHost,
            Processing.StartDumping,
            Processing.SetRule,
            Processing.GetSettings,
            Processing.SetOptions
        };

        #region Private fields
        private readonly NamedPipeServer _mainPipeServer;
        private System.ComponentModel.IContainer components = null;
        #endregion
        #region Public methods
        /// <summary>
        /// Constructor class
        /// </summary>
        public OptimizerService()
        {
            InitializeComponent();
            _mainPipeServer = new NamedPipeServer(ProductInfo.OptimizerMainPipeName,
                p =>
                {
                    // A null or empty line returns null, which makes the pipe server end that
                    // client's session.
                    if (string.IsNullOrEmpty(p))
                        return null;
                    PipeQueryResponse res;
                    try {
                        res = PipeQueryResponse.ProcessQuery(PipeQuery.Deserialize(p), Actions);
                    }
                    catch (JsonException) {
                        res = PipeQueryResponse.CreateNotRecognizedReply();
                    }

                    return res.Serialize();
                }
                );
        }

        public void StartServer(IHyperVManager manager, bool autoDump)
        {
            // Manager and monitoring are set before the pipe opens, so the first query finds
            // Processing configured.
            Processing.SetManager(manager);
            Processing.StartMonitoring(autoDump);
            _mainPipeServer.Start();
        }

        public void StopServer()
        {
            // Closing the pipe first means no new query reaches Processing while monitoring is
            // stopping.
            _mainPipeServer.Stop();
            Processing.StopMonitoring();
        }
        #endregion
        #region Protected methods

        /// <summary>
        /// Standard service method
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Started as a service, there is no manager to pass and automatic dumping is off.
            StartServer(null, false);
        }

        /// <summary>
        /// Standard service method
        /// </summary>
        protected override void OnStop()
        {
            StopServer();
        }

        /// <summary>
        /// Standard service method
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Standard service method
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "galtavex.OptimizerService";
        }
        #endregion
    }
}
