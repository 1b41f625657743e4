using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.WMI;

namespace LorreTro.UI
{
    public enum OpenDialogMode
    {
        File,
        Folder
    }

    /// <summary>
    /// A filter of the dialog, e.g. "txt files" with { "txt" }.
    /// </summary>
    public class FileExtensions
    {
        public string Description { get; set; }
        public string[] Extensions { get; set; }
    }

    /// <summary>
    /// Open dialog for a machine without the common dialogs (Server Core): the folders and files of
    /// this machine, or of the machine a given CIMV2 scope names, as WMI lists them (Win32_Directory,
    /// CIM_DataFile). The path box takes any folder (Enter opens it); in File mode OK returns the
    /// chosen file, in Folder mode the open folder or the chosen one.
    /// </summary>
    public class WmiOpenFileDialog : Form
    {
        private readonly OpenDialogMode _mode;
        private readonly FileExtensions[] _filters;
        private readonly ManagementScope _scope;
        private string _folder;

        private readonly TextBox _pathBox = new TextBox { Dock = DockStyle.Fill };
        private readonly Button _upButton = new Button { Text = "Up", Dock = DockStyle.Right, Width = 50 };
        private readonly ListView _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly ComboBox _filterBox = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button _okButton = new Button { Text = "OK", Dock = DockStyle.Right, Width = 75 };
        private readonly Button _cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 75 };

        public WmiOpenFileDialog(string dir, OpenDialogMode mode, FileExtensions[] filters, ManagementScope scope = null)
        {
            _scope = scope ?? WmiHelper.GetLocalScope(WmiConnectionType.CimV2);
            _mode = mode;
            _filters = filters ?? new FileExtensions[0];

            Size = new Size(560, 420);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            _list.Columns.Add("Name", 300);
            _list.Columns.Add("Size", 100, HorizontalAlignment.Right);
            foreach (var filter in _filters)
                _filterBox.Items.Add(string.Format("{0} ({1})", filter.Description, string.Join(";", filter.Extensions.Select(e => "*." + e))));
            _filterBox.Items.Add("All files (*.*)");
            _filterBox.SelectedIndex = 0;
            _filterBox.Visible = mode == OpenDialogMode.File;

            var top = new Panel { Dock = DockStyle.Top, Height = 24 };
            top.Controls.Add(_pathBox);
            top.Controls.Add(_upButton);
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            bottom.Controls.Add(_filterBox);
            bottom.Controls.Add(_okButton);
            bottom.Controls.Add(_cancelButton);
            Controls.Add(_list);
            Controls.Add(top);
            Controls.Add(bottom);

            _pathBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; Open(_pathBox.Text); } };
            _upButton.Click += (s, e) => Open(Parent(_folder));
            _list.DoubleClick += (s, e) => Choose(true);
            _okButton.Click += (s, e) => Choose(false);
            _filterBox.SelectedIndexChanged += (s, e) => Open(_folder);

            Open(dir);
            if (_folder == null)
                Open(dir != null && dir.Length >= 3 ? dir.Substring(0, 3) : @"C:\");
        }

        /// <summary>
        /// The chosen file (File mode) or folder (Folder mode), a full path on this machine.
        /// </summary>
        public string FilePath { get; private set; }

        private static string Parent(string folder)
        {
            var trimmed = folder.TrimEnd('\\');
            var slash = trimmed.LastIndexOf('\\');
            return slash < 0 ? folder : trimmed.Substring(0, slash + 1);
        }

        /// <summary>
        /// A folder opens on a double click, and in File mode on OK too; else OK takes the chosen
        /// item, in Folder mode the open folder when none is chosen.
        /// </summary>
        private void Choose(bool doubleClick)
        {
            var item = _list.SelectedItems.Cast<ListViewItem>().FirstOrDefault();
            if (item != null && (bool)item.Tag && (doubleClick || _mode == OpenDialogMode.File))
            {
                Open(_folder + item.Text);
                return;
            }

            if (item == null && _mode == OpenDialogMode.File)
                return;

            FilePath = item == null ? _folder : _folder + item.Text;
            if (FilePath.Length > 3)
                FilePath = FilePath.TrimEnd('\\');
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Lists <paramref name="folder"/> (X:\ or X:\dir): its folders first, then in File mode
        /// its files that pass the filter. A folder WMI does not know keeps the one shown.
        /// </summary>
        private void Open(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !PathHelpers.IsLocalPath(folder.Length == 2 ? folder + "\\" : folder))
            {
                _pathBox.Text = _folder;
                return;
            }

            folder = folder.TrimEnd('\\') + "\\";
            if (folder.Length > 3 && !_scope.CheckDirectoryPath(folder))
            {
                _pathBox.Text = _folder;
                return;
            }

            _folder = folder;
            _pathBox.Text = folder;
            var where = string.Format("Drive = '{0}' AND Path = '{1}'", folder.Substring(0, 2).EscapePath(), folder.Substring(2).EscapePath());
            var extensions = _mode == OpenDialogMode.File && _filterBox.SelectedIndex < _filters.Length
                ? new HashSet<string>(_filters[_filterBox.SelectedIndex].Extensions, StringComparer.OrdinalIgnoreCase)
                : null;

            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (var name in Names("Win32_Directory", where))
                _list.Items.Add(new ListViewItem(new[] { name.Item1, string.Empty }) { Tag = true });
            if (_mode == OpenDialogMode.File)
                foreach (var name in Names("CIM_DataFile", where).Where(n => extensions == null || extensions.Contains(n.Item3)))
                    _list.Items.Add(new ListViewItem(new[] { name.Item1, name.Item2 }) { Tag = false });
            _list.EndUpdate();
        }

        /// <summary>
        /// Name (the last part of the path), size and extension of each object of the class.
        /// </summary>
        private IEnumerable<Tuple<string, string, string>> Names(string className, string where)
        {
            using (var objects = _scope.GetWmiObjects(className, where))
                return objects.Cast<ManagementObject>().Select(o =>
                {
                    using (o)
                    {
                        var name = ((string)o["Name"]).TrimEnd('\\');
                        return Tuple.Create(name.Substring(name.LastIndexOf('\\') + 1), Convert.ToString(o["FileSize"]), (string)o["Extension"]);
                    }
                }).OrderBy(n => n.Item1, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
