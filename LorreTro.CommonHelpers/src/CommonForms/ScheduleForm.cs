using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace LorreTro.CommonHelpers.CommonForms
{
    /// <summary>
    /// Edits a schedule in place: name, description, start and optional end time, and its
    /// recurrence pattern. The schedule is changed only when the dialog closes with OK.
    /// </summary>
    public class ScheduleForm : Form
    {
        private static readonly string[] recurrenceNames =
            { "Every N minutes", "Every N days", "Weekly", "Monthly on days", "Monthly on weekdays" };
        private static readonly string[] weekNames = { "Every week", "First", "Second", "Third", "Fourth", "Last" };

        private readonly Schedule schedule;

        private TextBox textBoxName;
        private TextBox textBoxDescription;
        private DateTimePicker pickerStart;
        private CheckBox checkBoxEnd;
        private DateTimePicker pickerEnd;
        private ComboBox comboBoxRecurrence;
        private NumericUpDown numericInterval;
        private TextBox textBoxDays;
        private ComboBox comboBoxWeek;
        private CheckedListBox listDaysOfWeek;
        private CheckedListBox listMonths;
        private CheckBox checkBoxScanHost;

        public ScheduleForm(Schedule schedule)
        {
            this.schedule = schedule;
            InitializeComponent();

            textBoxName.Text = schedule.Name;
            textBoxDescription.Text = schedule.Description;
            pickerStart.Value = schedule.StartDateTime ?? DateTime.Now;
            checkBoxEnd.Checked = schedule.EndDateTime != null;
            pickerEnd.Value = schedule.EndDateTime ?? pickerStart.Value;
            comboBoxWeek.SelectedIndex = 0;
            numericInterval.Value = 1;

            RecurrencePattern pattern = schedule.Definition == null ? null : schedule.Definition.Item;
            comboBoxRecurrence.SelectedIndex = 1;
            if (pattern is MinuteRecurrence)
            {
                comboBoxRecurrence.SelectedIndex = 0;
                numericInterval.Value = Math.Max(1, ((MinuteRecurrence)pattern).MinutesInterval);
            }
            else if (pattern is DailyRecurrence)
            {
                numericInterval.Value = Math.Max(1, ((DailyRecurrence)pattern).DaysInterval);
            }
            else if (pattern is WeeklyRecurrence)
            {
                comboBoxRecurrence.SelectedIndex = 2;
                numericInterval.Value = Math.Max(1, ((WeeklyRecurrence)pattern).WeeksInterval);
                ShowSelector(listDaysOfWeek, ((WeeklyRecurrence)pattern).DaysOfWeek);
            }
            else if (pattern is MonthlyRecurrence)
            {
                comboBoxRecurrence.SelectedIndex = 3;
                textBoxDays.Text = ((MonthlyRecurrence)pattern).Days;
                ShowSelector(listMonths, ((MonthlyRecurrence)pattern).MonthsOfYear);
            }
            else if (pattern is MonthlyDOWRecurrence)
            {
                MonthlyDOWRecurrence dow = (MonthlyDOWRecurrence)pattern;
                comboBoxRecurrence.SelectedIndex = 4;
                comboBoxWeek.SelectedIndex = dow.WhichWeekSpecified ? (int)dow.WhichWeek + 1 : 0;
                ShowSelector(listDaysOfWeek, dow.DaysOfWeek);
                ShowSelector(listMonths, dow.MonthsOfYear);
            }
            checkBoxScanHost.Checked = pattern != null && pattern.ScanHost;
            UpdateState();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.textBoxName = AddRow("Name:", 12, new TextBox());
            this.textBoxDescription = AddRow("Description:", 40, new TextBox());
            this.pickerStart = AddRow("Start:", 68, new DateTimePicker());
            this.checkBoxEnd = new CheckBox();
            this.checkBoxEnd.Text = "End:";
            this.checkBoxEnd.Location = new Point(12, 96);
            this.checkBoxEnd.Size = new Size(100, 20);
            this.checkBoxEnd.CheckedChanged += new EventHandler(this.control_Changed);
            this.Controls.Add(this.checkBoxEnd);
            this.pickerEnd = AddRow(null, 96, new DateTimePicker());
            foreach (DateTimePicker picker in new DateTimePicker[] { this.pickerStart, this.pickerEnd })
            {
                picker.Format = DateTimePickerFormat.Custom;
                picker.CustomFormat = "yyyy-MM-dd HH:mm";
            }
            this.comboBoxRecurrence = AddRow("Recurrence:", 124, new ComboBox());
            this.comboBoxRecurrence.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxRecurrence.Items.AddRange(recurrenceNames);
            this.comboBoxRecurrence.SelectedIndexChanged += new EventHandler(this.control_Changed);
            this.numericInterval = AddRow("Interval:", 152, new NumericUpDown());
            this.numericInterval.Minimum = 1;
            this.numericInterval.Maximum = 100000;
            this.textBoxDays = AddRow("Days (1-31):", 180, new TextBox());
            this.comboBoxWeek = AddRow("Week of month:", 208, new ComboBox());
            this.comboBoxWeek.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxWeek.Items.AddRange(weekNames);

            this.listDaysOfWeek = new CheckedListBox();
            this.listDaysOfWeek.Location = new Point(12, 240);
            this.listDaysOfWeek.Size = new Size(150, 124);
            this.listDaysOfWeek.CheckOnClick = true;
            foreach (FieldInfo field in typeof(DaysOfWeekSelector).GetFields())
            {
                this.listDaysOfWeek.Items.Add(field.Name);
            }
            this.listMonths = new CheckedListBox();
            this.listMonths.Location = new Point(172, 240);
            this.listMonths.Size = new Size(216, 124);
            this.listMonths.CheckOnClick = true;
            this.listMonths.MultiColumn = true;
            this.listMonths.ColumnWidth = 100;
            for (int i = 0; i < 12; i++)
            {
                this.listMonths.Items.Add(CultureInfo.InvariantCulture.DateTimeFormat.MonthNames[i]);
            }
            this.checkBoxScanHost = new CheckBox();
            this.checkBoxScanHost.Text = "Scan host";
            this.checkBoxScanHost.Location = new Point(12, 372);
            this.checkBoxScanHost.Size = new Size(150, 20);

            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            buttonOk.Location = new Point(232, 400);
            buttonOk.Size = new Size(75, 23);
            buttonOk.Click += new EventHandler(this.buttonOk_Click);
            Button buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.Location = new Point(313, 400);
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.listDaysOfWeek, this.listMonths, this.checkBoxScanHost, buttonOk, buttonCancel });
            this.AcceptButton = buttonOk;
            this.CancelButton = buttonCancel;
            this.ClientSize = new Size(400, 435);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Schedule";
            this.ResumeLayout(false);
        }

        private T AddRow<T>(string label, int top, T control) where T : Control
        {
            if (label != null)
            {
                Label labelControl = new Label();
                labelControl.Text = label;
                labelControl.Location = new Point(12, top + 3);
                labelControl.Size = new Size(100, 17);
                this.Controls.Add(labelControl);
            }
            control.Location = new Point(118, top);
            control.Size = new Size(270, 20);
            this.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// The selectors' bool fields are listed in the same order as the list items.
        /// </summary>
        private static void ShowSelector(CheckedListBox list, object selector)
        {
            if (selector == null)
            {
                return;
            }
            FieldInfo[] fields = selector.GetType().GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                list.SetItemChecked(i, (bool)fields[i].GetValue(selector));
            }
        }

        private static T ReadSelector<T>(CheckedListBox list) where T : new()
        {
            T selector = new T();
            FieldInfo[] fields = typeof(T).GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].SetValue(selector, list.GetItemChecked(i));
            }
            return selector;
        }

        private void UpdateState()
        {
            int recurrence = comboBoxRecurrence.SelectedIndex;
            pickerEnd.Enabled = checkBoxEnd.Checked;
            numericInterval.Enabled = recurrence <= 2;
            textBoxDays.Enabled = recurrence == 3;
            comboBoxWeek.Enabled = recurrence == 4;
            listDaysOfWeek.Enabled = recurrence == 2 || recurrence == 4;
            listMonths.Enabled = recurrence >= 3;
        }

        private void control_Changed(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            int recurrence = comboBoxRecurrence.SelectedIndex;
            if (textBoxName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Please enter a schedule name.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (recurrence == 3 && !Schedule.TryParseDays(textBoxDays.Text))
            {
                MessageBox.Show(this, "Please enter days of month from 1 to 31, separated by commas; ranges such as 1-5 are allowed.",
                    AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            int interval = (int)numericInterval.Value;
            RecurrencePattern pattern;
            switch (recurrence)
            {
                case 0:
                    pattern = new MinuteRecurrence() { MinutesInterval = interval };
                    break;
                case 1:
                    pattern = new DailyRecurrence() { DaysInterval = interval };
                    break;
                case 2:
                    pattern = new WeeklyRecurrence() { WeeksInterval = interval, DaysOfWeek = ReadSelector<DaysOfWeekSelector>(listDaysOfWeek) };
                    break;
                case 3:
                    pattern = new MonthlyRecurrence() { Days = textBoxDays.Text.Trim(), MonthsOfYear = ReadSelector<MonthsOfYearSelector>(listMonths) };
                    break;
                default:
                    pattern = new MonthlyDOWRecurrence()
                    {
                        DaysOfWeek = ReadSelector<DaysOfWeekSelector>(listDaysOfWeek),
                        MonthsOfYear = ReadSelector<MonthsOfYearSelector>(listMonths),
                        WhichWeekSpecified = comboBoxWeek.SelectedIndex > 0,
                        WhichWeek = (WeekNumber)Math.Max(0, comboBoxWeek.SelectedIndex - 1)
                    };
                    break;
            }
            pattern.ScanHost = checkBoxScanHost.Checked;

            schedule.Name = textBoxName.Text.Trim();
            schedule.Description = textBoxDescription.Text;
            schedule.StartDateTime = pickerStart.Value;
            schedule.EndDateTime = checkBoxEnd.Checked ? (DateTime?)pickerEnd.Value : null;
            if (schedule.Definition == null)
            {
                schedule.Definition = new ScheduleDefinition();
            }
            schedule.Definition.Item = pattern;
            DialogResult = DialogResult.OK;
        }
    }
}
