/*
 * Shows background tasks in a table, with a details list and a step list below it, and keeps the
 * rows in step with the shared task collection and with each running task's events. The
 * constructor builds the columns, loads tasks started within the retention period, listens for
 * additions to the collection and binds column widths and splitter positions into form settings.
 * Running tasks raise progress and finish events that update their row, and also the step list
 * when that row is the single selection. Selecting a row fills both lists, and the row button
 * either cancels the task or shows its exceptions. Closing saves the settings, removes the
 * handlers and then calls the close signal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using Itenso.Configuration;
using LorreTro.UI;
using Row = XPTable.Models.Row;
using Table = XPTable.Models.Table;
using XPTable.Events;
using XPTable.Models;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class TaskList : Form
    {
        /// <summary>
        /// Positions of the table columns. ConvertTaskToRow builds its cells in this same order,
        /// and Count sizes the column array.
        /// </summary>
        private enum ColumnIndex
        {
            StartTime,
            Host,
            Description,
            Status,
            Progress,
            Button,
            FinishTime,
            Count
        }

        #region Private data

        /// <summary>
        /// Holds the column-width and splitter bindings. It is saved explicitly in
        /// TaskList_FormClosing because SaveOnClose is turned off.
        /// </summary>
        private readonly FormSettings _formSettings;
        /// <summary>
        /// Kept so that TaskList_FormClosing can remove the CollectionChanged handler from the same
        /// collection.
        /// </summary>
        private readonly ObservableCollection<BackgroundTask> _taskCollection;
        /// <summary>
        /// Invoked last in TaskList_FormClosing, after every handler has been removed.
        /// </summary>
        private readonly Action _taskListClosedSignal;

        #endregion

        #region Constructors

        public TaskList(ObservableCollection<BackgroundTask> taskCollection, Action taskListClosedSignal)
        {
            InitializeComponent();

            Icon = ProductInfo.GetMainIcon();

            _taskListClosedSignal = taskListClosedSignal;

            _taskCollection = taskCollection;

            tableTasks.FullRowSelect = true;
            tableTasks.MultiSelect = false;

            // Each slot is indexed by ColumnIndex, so the column order matches the cell order in
            // ConvertTaskToRow. All columns are read-only.
            Column[] columns = new Column[(int)ColumnIndex.Count];
            columns[(int)ColumnIndex.StartTime] = new TextColumn("Start Time", 110) { Editable = false };
            columns[(int)ColumnIndex.Host] = new TextColumn("Host", 150) { Editable = false };
            columns[(int)ColumnIndex.Description] = new TextColumn("Description", 200, true) { Editable = false };
            columns[(int)ColumnIndex.Status] = new TextColumn("Status", 200, true) { Editable = false };
            columns[(int)ColumnIndex.Progress] = new ProgressBarColumn("Progress", 150, true) { Editable = false };
            columns[(int)ColumnIndex.Button] = new ButtonColumn(string.Empty, 120, true) { Editable = false };
            columns[(int)ColumnIndex.FinishTime] = new TextColumn("Finish Time", 110) { Editable = false };

            tableTasks.ColumnModel = new ColumnModel(columns);

            TableModel model = new TableModel { RowHeight = 22 };

            // From here on, each task added to the collection is inserted as a row by
            // taskCollection_CollectionChanged.
            taskCollection.CollectionChanged += taskCollection_CollectionChanged;

            // we have to show only the task log tasks which are within the retention period
            DateTime startMin = DateTime.Now - TimeSpan.FromDays(TaskLogSettings.RetentionPeriodInDays);

            // With a retention of 7 days, a task that started eight days ago is skipped and one
            // that started six days ago gets a row. Skipped tasks also get no event handlers,
            // because those are attached in ConvertTaskToRow.
            foreach (var task in taskCollection.Where(p => p.StartTime >= startMin))
                model.Rows.Add(ConvertTaskToRow(task));

            tableTasks.TableModel = model;

            _formSettings = new FormSettings(this) { SaveOnClose = false };

            int i = 0;
            // Keys use the column position; for example, the third column's width is stored as
            // Tasks.Column2.Width.
            foreach (var column in tableTasks.ColumnModel.Columns.Cast<Column>())
            {
                _formSettings.Settings.Add(new PropertySetting("Tasks.Column" + i + ".Width", column, "Width"));
                ++i;
            }

            _formSettings.Settings.Add(new PropertySetting("HorizontalSplitter", splitContainerHorizontal, "SplitterDistance"));
            _formSettings.Settings.Add(new PropertySetting("VerticalSplitter", splitContainerVertical, "SplitterDistance"));

            i = 0;
            foreach (var column in listViewDetails.Columns.Cast<ColumnHeader>())
            {
                _formSettings.Settings.Add(new PropertySetting("Details.Column" + i + ".Width", column, "Width"));
                ++i;
            }

            i = 0;
            foreach (var column in listViewSteps.Columns.Cast<ColumnHeader>())
            {
                _formSettings.Settings.Add(new PropertySetting("Steps.Column" + i + ".Width", column, "Width"));
                ++i;
            }
        }

        /// <summary>
        /// Builds a row whose Tag is the task, with one cell per ColumnIndex entry. The Finish Time
        /// cell starts empty and is filled by DisableTask. Only in-progress tasks get
        /// ProgressChanged and TaskFinished handlers; a task in any other state is shown in its
        /// final state at once.
        /// </summary>
        private Row ConvertTaskToRow(BackgroundTask task)
        {
            Row row = new Row(new[]
                                  {
                                      new Cell(task.StartTime.ToString(CultureInfo.CurrentUICulture)),
                                      new Cell(task.HostFqdn),
                                      new Cell(task.Description),
                                      new Cell(task.Status),
                                      new Cell(task.Percentage),
                                      new Cell("Stop"),
                                      new Cell()
                                  }) { Tag = task };

            // Index 5 is ColumnIndex.Button.
            if (!task.CanBeCancelled)
                row.Cells[5].Enabled = false;

            if (task.GeneralStatus == BackgroundTaskStatus.InProgress)
            {
                task.ProgressChanged += task_ProgressChanged;
                task.TaskFinished += task_TaskFinished;
            }
            else
            {
                DisableTask(row);
            }

            return row;
        }

        /// <summary>
        /// Only Add is handled, and only the first item of NewItems gets a row; removals and resets
        /// leave the table unchanged. The new row goes to the top, and the table is then re-sorted
        /// if a sorting column is set, so the row lands in sort order.
        /// </summary>
        private void taskCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            BackgroundTask task = (BackgroundTask)e.NewItems[0];

            // BeginUpdate and EndUpdate bracket the insert and the sort as one update.
            tableTasks.BeginUpdate();
            tableTasks.TableModel.Rows.Insert(0, ConvertTaskToRow(task));

            if (tableTasks.SortingColumn >= 0)
                tableTasks.Sort(tableTasks.SortingColumn, tableTasks.ColumnModel.Columns[tableTasks.SortingColumn].SortOrder);

            tableTasks.EndUpdate();
        }

        /// <summary>
        /// Shows a task's final state: the status text from GeneralStatus, the last percentage and
        /// the finish time. The button is enabled and labelled Exceptions only for failed tasks;
        /// for any other state it is disabled and labelled Completed.
        /// </summary>
        private static void DisableTask(Row row)
        {
            BackgroundTask task = (BackgroundTask)row.Tag;
            row.Cells[(int)ColumnIndex.Status].Text = task.GeneralStatus.ToString();
            row.Cells[(int)ColumnIndex.Progress].Data = task.Percentage;

            if (task.GeneralStatus == BackgroundTaskStatus.Failed)
            {
                row.Cells[(int)ColumnIndex.Button].Enabled = true;
                row.Cells[(int)ColumnIndex.Button].Text = "Exceptions";
            }
            else
            {
                row.Cells[(int)ColumnIndex.Button].Enabled = false;
                row.Cells[(int)ColumnIndex.Button].Text = "Completed";
            }

            row.Cells[(int)ColumnIndex.FinishTime].Text = task.FinishTime.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Finds the row by reference to the sending task; Single throws if no row, or more than
        /// one row, holds it. The step list is refreshed only when that row is the single
        /// selection.
        /// </summary>
        private void task_TaskFinished(object sender, EventArgs e)
        {
            Row row = tableTasks.TableModel.Rows.Cast<Row>().Single(p => p.Tag == sender);
            DisableTask(row);
            FillStepList(row.Index, ((BackgroundTask)row.Tag).TaskSteps);
        }

        /// <summary>
        /// Does nothing unless exactly one row is selected and it is rowIndex, so a background
        /// update never replaces the steps shown for another task. Each tuple's Item2 goes in the
        /// Status column and Item1 in the Step column.
        /// </summary>
        private void FillStepList(int rowIndex, IEnumerable<Tuple<string, string>> steps)
        {
            if (tableTasks.TableModel.Selections.SelectedIndicies.Length != 1 ||
                tableTasks.TableModel.Selections.SelectedIndicies[0] != rowIndex)
                return;

            listViewSteps.Items.Clear();

            foreach (var step in steps)
                listViewSteps.Items.Add(new ListViewItem(new []{ step.Item2, step.Item1 }));
        }

        /// <summary>
        /// The status and progress cells change only while the task is InProgress. The step list is
        /// rebuilt only when there are steps and the status text differs from what the cell held
        /// before. For example, two reports that both say Copying, at 40 and then 60 percent, move
        /// the bar but leave the steps alone.
        /// </summary>
        private void task_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            BackgroundTask task = (BackgroundTask)sender;
            Row row = tableTasks.TableModel.Rows.Cast<Row>().Single(p => p.Tag == sender);

            string oldStatus = row.Cells[(int)ColumnIndex.Status].Text;

            if (task.GeneralStatus == BackgroundTaskStatus.InProgress)
            {
                row.Cells[(int)ColumnIndex.Status].Text = e.Status;
                row.Cells[(int)ColumnIndex.Progress].Data = e.PercentCompleted;
            }

            var steps = task.TaskSteps;

            if (steps.Length == 0 || oldStatus.Equals(e.Status))
                return;

            FillStepList(row.Index, steps);
        }

        private void tableTasks_CellButtonClicked(object sender, CellButtonEventArgs e)
        {
            // Reads the clicked cell from the non-public field source of CellEventArgsBase by
            // reflection. The cell's row Tag gives the task.
            FieldInfo fieldInfo = typeof(CellEventArgsBase).GetField("source", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            Cell cell = (Cell)fieldInfo.GetValue(e);
            BackgroundTask task = (BackgroundTask)cell.Row.Tag;

            // Maps the cell position back to ColumnIndex; only the Button column triggers an
            // action.
            ColumnIndex c = (ColumnIndex)cell.Index;

            switch (c)
            {
                case ColumnIndex.Button:
                {
                    // A failed task's button reads Exceptions and shows the exception details.
                    // Otherwise the click cancels the task. The button is disabled for completed
                    // tasks and for tasks that cannot be cancelled, so those cannot reach this
                    // point through an enabled button.
                    if (task.GeneralStatus == BackgroundTaskStatus.Failed)
                    {
                        MessageBox.Show(task.FormattedExceptionDetails, cell.Text, MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                    else
                    {
                        task.CancelTask();
                    }

                    break;
                }
            }
        }


        /// <summary>
        /// Saves the settings first, then removes the collection handler and the per-task handlers
        /// for every row, and only then signals that the window is closing.
        /// </summary>
        private void TaskList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Save settings
            _formSettings.Save();

            // Unsubscribe from the events of the collection of background tasks
            _taskCollection.CollectionChanged -= taskCollection_CollectionChanged;

            foreach (BackgroundTask task in tableTasks.TableModel.Rows.Cast<Row>().Select(row => (BackgroundTask)row.Tag))
            {
                task.ProgressChanged -= task_ProgressChanged;
                task.TaskFinished -= task_TaskFinished;
            }

            // Signal that the window is closing
            _taskListClosedSignal.Invoke();
        }

        /// <summary>
        /// An empty selection clears both lists, and reselecting the same single row keeps them as
        /// they are. Any other change clears both lists and refills them from the first newly
        /// selected row: the details as key and value, the steps as status and step.
        /// </summary>
        private void tableTasks_SelectionChanged(object sender, SelectionEventArgs e)
        {
            // Deselect, clear all
            if (e.NewSelectedIndicies.Length == 0)
            {
                ClearLists();
                return;
            }

            // The same selection, nothing to do
            if (e.OldSelectedIndicies.Length == 1 && e.NewSelectedIndicies[0] == e.OldSelectedIndicies[0])
                return;

            ClearLists();

            // Fill the lists for the specified task
            BackgroundTask task = (BackgroundTask)tableTasks.TableModel.Rows[e.NewSelectedIndicies[0]].Tag;

            foreach (KeyValuePair<string, string> detail in task.Details)
                listViewDetails.Items.Add(new ListViewItem(new [] { detail.Key, detail.Value }));

            foreach (var step in task.TaskSteps)
                listViewSteps.Items.Add(new ListViewItem(new[] { step.Item2, step.Item1 }));
        }

        private void ClearLists()
        {
            listViewDetails.Items.Clear();
            listViewSteps.Items.Clear();
        }

        #endregion
    }
}
