/*
 * Shows a read-only grid of schedules gathered from several schedule managers and lets the user
 * add, edit or remove them. FillSchedules merges the managers' schedules into one list keyed by
 * Id. The grid runs in virtual mode and holds no data itself: every change resets RowCount, and
 * CellValueNeeded reads cells from that list by row index. Add and Edit open a ScheduleForm and,
 * on OK, save the schedule to every manager; Remove deletes by Id from every manager; each action
 * then refills the list. Failures go to ExceptionPolicy and a message box instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro
{
    namespace CommonHelpers
    {
        namespace CommonForms
        {
            public class ScheduleListForm : Form
            {
                /// <summary>
                /// Every add, edit and remove is sent to all of these managers in turn.
                /// </summary>
                private readonly IEnumerable<IScheduleManager> managers;
                /// <summary>
                /// Merged, deduplicated list behind the virtual grid, where a grid row index is the
                /// index into this list; it stays null if the first fill fails.
                /// </summary>
                private IEnumerable<Schedule> schedules;

                protected override void Dispose(bool disposing)
                {
                    if (disposing && (components != null)) {
                        components.Dispose();
                    }
                    base.Dispose(disposing);
                }

                private IContainer components;
                
                private System.Windows.Forms.DataGridView dataGridViewSchedules;
                private System.Windows.Forms.Button buttonClose;
                private System.Windows.Forms.Button buttonAdd;
                private System.Windows.Forms.Button buttonRemove;
                private System.Windows.Forms.Button buttonEdit;
                private System.Windows.Forms.DataGridViewTextBoxColumn columnId;
                private System.Windows.Forms.DataGridViewTextBoxColumn columnName;
                private System.Windows.Forms.DataGridViewTextBoxColumn columnDescription;
                private System.Windows.Forms.DataGridViewTextBoxColumn columnLastRunTime;
                private System.Windows.Forms.DataGridViewTextBoxColumn columnNextRunTime;

                /// <summary>
                /// The column order Id, Name, Description, Last Run Time, Next Run Time must match
                /// the indices in CellValueNeeded; the Id column is hidden, but GetSelectedShedule
                /// reads it from cell 0. Multi-select is off, so at most one row is selected.
                /// </summary>
                private void InitializeComponent()
                {
                    this.dataGridViewSchedules = new System.Windows.Forms.DataGridView();
                    this.buttonClose = new System.Windows.Forms.Button();
                    this.buttonAdd = new System.Windows.Forms.Button();
                    this.buttonRemove = new System.Windows.Forms.Button();
                    this.buttonEdit = new System.Windows.Forms.Button();
                    this.columnId = new System.Windows.Forms.DataGridViewTextBoxColumn();
                    this.columnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
                    this.columnDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
                    this.columnLastRunTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
                    this.columnNextRunTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
                    ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSchedules)).BeginInit();
                    this.SuspendLayout();
                    // 
                    // dataGridViewSchedules
                    // 
                    this.dataGridViewSchedules.AllowUserToAddRows = false;
                    this.dataGridViewSchedules.AllowUserToDeleteRows = false;
                    this.dataGridViewSchedules.AllowUserToResizeRows = false;
                    this.dataGridViewSchedules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                    | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
                    this.dataGridViewSchedules.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
                    this.dataGridViewSchedules.CausesValidation = false;
                    this.dataGridViewSchedules.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                    this.dataGridViewSchedules.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnId,
            this.columnName,
            this.columnDescription,
            this.columnLastRunTime,
            this.columnNextRunTime});
                    this.dataGridViewSchedules.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
                    this.dataGridViewSchedules.Location = new System.Drawing.Point(13, 13);
                    this.dataGridViewSchedules.MultiSelect = false;
                    this.dataGridViewSchedules.Name = "dataGridViewSchedules";
                    this.dataGridViewSchedules.ReadOnly = true;
                    this.dataGridViewSchedules.RowHeadersVisible = false;
                    this.dataGridViewSchedules.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
                    this.dataGridViewSchedules.ShowCellErrors = false;
                    this.dataGridViewSchedules.ShowCellToolTips = false;
                    this.dataGridViewSchedules.ShowEditingIcon = false;
                    this.dataGridViewSchedules.ShowRowErrors = false;
                    this.dataGridViewSchedules.Size = new System.Drawing.Size(599, 275);
                    this.dataGridViewSchedules.TabIndex = 0;
                    this.dataGridViewSchedules.VirtualMode = true;
                    this.dataGridViewSchedules.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dataGridViewSchedules_CellValueNeeded);
                    // 
                    // buttonClose
                    // 
                    this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                    this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    this.buttonClose.Location = new System.Drawing.Point(537, 294);
                    this.buttonClose.Name = "buttonClose";
                    this.buttonClose.Size = new System.Drawing.Size(75, 23);
                    this.buttonClose.TabIndex = 1;
                    this.buttonClose.Text = "Close";
                    this.buttonClose.UseVisualStyleBackColor = true;
                    // 
                    // buttonAdd
                    // 
                    this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                    this.buttonAdd.Location = new System.Drawing.Point(243, 294);
                    this.buttonAdd.Name = "buttonAdd";
                    this.buttonAdd.Size = new System.Drawing.Size(75, 23);
                    this.buttonAdd.TabIndex = 2;
                    this.buttonAdd.Text = "Add";
                    this.buttonAdd.UseVisualStyleBackColor = true;
                    this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
                    // 
                    // buttonRemove
                    // 
                    this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                    this.buttonRemove.Location = new System.Drawing.Point(405, 294);
                    this.buttonRemove.Name = "buttonRemove";
                    this.buttonRemove.Size = new System.Drawing.Size(75, 23);
                    this.buttonRemove.TabIndex = 3;
                    this.buttonRemove.Text = "Remove";
                    this.buttonRemove.UseVisualStyleBackColor = true;
                    this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
                    // 
                    // buttonEdit
                    // 
                    this.buttonEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                    this.buttonEdit.Location = new System.Drawing.Point(324, 294);
                    this.buttonEdit.Name = "buttonEdit";
                    this.buttonEdit.Size = new System.Drawing.Size(75, 23);
                    this.buttonEdit.TabIndex = 4;
                    this.buttonEdit.Text = "Edit";
                    this.buttonEdit.UseVisualStyleBackColor = true;
                    this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
                    // 
                    // columnId
                    // 
                    this.columnId.HeaderText = "Id";
                    this.columnId.Name = "columnId";
                    this.columnId.ReadOnly = true;
                    this.columnId.Visible = false;
                    // 
                    // columnName
                    // 
                    this.columnName.HeaderText = "Name";
                    this.columnName.Name = "columnName";
                    this.columnName.ReadOnly = true;
                    // 
                    // columnDescription
                    // 
                    this.columnDescription.HeaderText = "Description";
                    this.columnDescription.Name = "columnDescription";
                    this.columnDescription.ReadOnly = true;
                    // 
                    // columnLastRunTime
                    // 
                    this.columnLastRunTime.HeaderText = "Last Run Time";
                    this.columnLastRunTime.Name = "columnLastRunTime";
                    this.columnLastRunTime.ReadOnly = true;
                    // 
                    // columnNextRunTime
                    // 
                    this.columnNextRunTime.HeaderText = "Next Run Time";
                    this.columnNextRunTime.Name = "columnNextRunTime";
                    this.columnNextRunTime.ReadOnly = true;
                    // 
                    // ScheduleListForm
                    // 
                    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                    this.ClientSize = new System.Drawing.Size(624, 329);
                    this.Controls.Add(this.buttonEdit);
                    this.Controls.Add(this.buttonRemove);
                    this.Controls.Add(this.buttonAdd);
                    this.Controls.Add(this.buttonClose);
                    this.Controls.Add(this.dataGridViewSchedules);
                    this.Name = "ScheduleListForm";
                    this.Text = "Antivirus Schedule List";
                    ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSchedules)).EndInit();
                    this.ResumeLayout(false);
                }

                public ScheduleListForm(IEnumerable<IScheduleManager> managers)
                {
                    this.InitializeComponent();

                    this.managers = managers;
                    // A failure here is shown to the user instead of stopping the form from
                    // opening, and the grid then stays empty.
                    try
                    {
                        FillSchedules();

                        // In virtual mode RowCount is the only link between the list and the grid,
                        // so it is reset after every fill.
                        this.dataGridViewSchedules.RowCount = schedules.Count();
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex);
                        MessageBox.Show(string.Format(
                            CultureInfo.InvariantCulture,
                            "Can't get schedules list. Error: {0}",
                            ex.Message),
                            AssemblyProperties.AssemblyProduct,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }

                /// <summary>
                /// Keeps the first schedule seen for each Id: managers returning ids 1, 2 and then
                /// 2, 3 give 1, 2, 3, with 2 taken from the first manager. The whole list is
                /// rebuilt each time, so removed schedules drop out.
                /// </summary>
                private void FillSchedules()
                {
                    List<Schedule> list = new List<Schedule>();
                    foreach (IScheduleManager manager in managers)
                    {
                        foreach (Schedule s in manager.GetSchedules())
                        {
                            if (!list.Any(p => p.Id == s.Id))
                            {
                                list.Add(s);
                            }
                        }
                    }

                    schedules = list;
                }

                private void dataGridViewSchedules_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
                {
                    Schedule sc = null;
                    // Rows at or past the end of the list get no value.
                    sc = schedules.Count() > e.RowIndex ? schedules.ElementAt(e.RowIndex) : null;
                    if (sc != null)
                    {
                        switch (e.ColumnIndex)
                        {
                            case 0:
                                e.Value = sc.Id;
                                break;
                            case 1:
                                e.Value = sc.Name;
                                break;
                            case 2:
                                e.Value = sc.Description;
                                break;
                            case 3:
                                // An unset last run time shows as an empty cell, while the next
                                // run time is passed through unformatted.
                                e.Value = sc.LastRunTime.HasValue ? sc.LastRunTime.ToString() : "";
                                break;
                            case 4:
                                e.Value = sc.NextRunTime;
                                break;
                            default:
                                break;

                        }
                    }
                }

                private void buttonAdd_Click(object sender, EventArgs e)
                {
                    // A new schedule goes through the same dialog and save path as an edited one.
                    Schedule sheduleToEdit = new Schedule();
                    EditSchedule(sheduleToEdit);
                }

                private void buttonEdit_Click(object sender, EventArgs e)
                {
                    Schedule sheduleToEdit = GetSelectedShedule();
                    if (sheduleToEdit == null)
                    {
                        return;
                    }
                    EditSchedule(sheduleToEdit);
                }

                private Schedule GetSelectedShedule()
                {
                    if (dataGridViewSchedules.SelectedRows != null && dataGridViewSchedules.SelectedRows.Count > 0)
                    {
                        // The hidden Id cell holds the schedule's Guid, and its text parses back
                        // into a Guid to find the schedule; no match returns null.
                        Guid id = new Guid(dataGridViewSchedules.SelectedRows[0].Cells[0].Value.ToString());
                        return schedules.Where(sch => sch.Id == id).FirstOrDefault();
                    }
                    return null;
                }

                private void buttonRemove_Click(object sender, EventArgs e)
                {
                    Schedule schedule = GetSelectedShedule();
                    if (schedule == null)
                    {
                        return;
                    }

                    try
                    {
                        // The cursor is restored in finally even when a manager throws; an
                        // exception stops the loop, so managers later in the sequence are not
                        // asked and the list is not refreshed.
                        Cursor originalCursor = Cursor.Current;
                        Cursor.Current = Cursors.WaitCursor;
                        try
                        {
                            foreach (var manager in managers)
                            {
                                manager.RemoveSchedule(schedule.Id);
                            }

                            FillSchedules();

                            this.dataGridViewSchedules.RowCount = schedules.Count();

                        }
                        finally
                        {
                            Cursor.Current = originalCursor;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex);
                        MessageBox.Show(string.Format(
                            CultureInfo.InvariantCulture,
                            "Can't remove schedule. Error: {0}",
                            ex.Message),
                            AssemblyProperties.AssemblyProduct,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
                private void EditSchedule(Schedule schedule)
                {
                    try
                    {
                        ScheduleForm scForm = new ScheduleForm(schedule);
                        // Only an OK result saves: the same instance given to the dialog is then
                        // sent to every manager, and the list is rebuilt from them.
                        if (scForm.ShowDialog() == DialogResult.OK)
                        {
                            Cursor originalCursor = Cursor.Current;
                            Cursor.Current = Cursors.WaitCursor;
                            try
                            {
                                foreach(var manager in managers)
                                {
                                    manager.SetSchedule(schedule);
                                }

                                FillSchedules();

                                this.dataGridViewSchedules.RowCount = schedules.Count();
                            }
                            finally
                            {
                                Cursor.Current = originalCursor;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex);
                        MessageBox.Show(string.Format(
                            CultureInfo.InvariantCulture,
                            "Can't change schedule. Error: {0}",
                            ex.Message),
                            AssemblyProperties.AssemblyProduct,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
        }
    }
}
