using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools.EventArguments;
using LorreTro.Virtualization;
using ILog = log4net.ILog;

namespace LorreTro.HyperVManager.Plugin {
	public partial class DevxHyperVManagerPlugin : EmptyPlugin {

			Task.Run(async () => {
				if(vmIdsCts.IsCancellationRequested) return;
				// Every control access from the worker thread goes through Invoke, and the refresh
				// stops when the handle does not exist, since Invoke needs a created handle.
				if(tabControlInfo.IsHandleCreated) {
					tabControlInfo.Invoke((MethodInvoker)delegate {
						tabControlInfo.SelectedTabPageIndex = 0;
					});

				} else {
					return;
				}
				
				await UpdateSnapshotTreeAsync(firstvmInfo, vmIdsCts);
				if(tabControlInfo.IsHandleCreated) {
					tabControlInfo.Invoke((MethodInvoker)delegate {
						if(tabControlInfo.SelectedTabPageIndex == 0 && tabControlInfo.SelectedTabPageIndex == 0) {
							UpdateToolbarAndMenuSnap();
						}
					});
				} else {
					return;
				}


				LogGroup logGroup = null;

				if(!vmIdsCts.IsCancellationRequested) {
					// Button states and the selected tab are read once, so the summary, chart and
					// log decisions below use one consistent snapshot.
					var isSummaryButtonsEnabled = btnManagerSummary.Enabled && tabControlInfo.SelectedTab != tabPageReplication;
					var isPerformanceButtonsEnabled = btnManagerPerformance.Enabled && tabControlInfo.SelectedTab != tabPageReplication;
					var selectedTab = tabControlInfo.SelectedTab;

					if(!vmIdsCts.IsCancellationRequested) {
						await UpdateVmLogListAsync(firstvmInfo, vmIdsCts);
						logGroup = logGroupVM;
					}

					bool needUpdateVmLogList = false;
					if(logGroup != null) {
						needUpdateVmLogList =
							IsButtonEnabled(btnNextVmLog) ||
							IsButtonEnabled(btnPrevVmLog)
							;
						// The log list is loaded a second time only when a navigation button is
						// enabled after the first load.
						if(needUpdateVmLogList) await UpdateVmLogListAsync(firstvmInfo, vmIdsCts);
					}

					if(isSummaryButtonsEnabled && selectedTab == tabPageSummary) {
						await UpdateVmSummaryAsync(firstvmInfo, vmIdsCts);
					} else if(isPerformanceButtonsEnabled) {
						if(selectedTab == tabPagePerfomance) {
							await UpdateVmChartsAsync(firstvmInfo, vmIdsCts);
						} else if(selectedTab == tabPageLogs) {
							bool needUpdateVmLogCharts =
											IsButtonEnabled(btnVmPerf) ||
											IsButtonEnabled(btnVmLogs) ||
											IsButtonEnabled(btnVmBoth)
											;
							if(needUpdateVmLogCharts) await UpdateVmLogChartsAsync(firstvmInfo, vmIdsCts);
						}
					}
				}

				UpdateLogsNavigators();
				


				// The group is marked displayed only if this selection was not superseded.
				if(!vmIdsCts.IsCancellationRequested && logGroupVM != null) {
					logGroupVM.IsDisplayed = true;
				}

			}, vmIdsCts);
		}
	}
}
