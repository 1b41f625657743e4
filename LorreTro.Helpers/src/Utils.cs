using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using LorreTro.Helpers.SafeHandles;

namespace LorreTro.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// The account the process runs as, in DOMAIN\user form where the system gives one.
        /// </summary>
        public static string GetCurrentUserAccount()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return identity.Name;
        }

        public static string GetExecutingPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The root of the system drive, e.g. "C:\".
        /// </summary>
        public static string GetSystemRootPath()
        {
            return Path.GetPathRoot(Environment.SystemDirectory);
        }

        /// <summary>
        /// A 32-bit process on a 64-bit system.
        /// </summary>
        public static bool IsWow64()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        /// <summary>
        /// Win32_OperatingSystem.ProductType: 1 is a workstation, 2 a domain controller and 3 a
        /// server.
        /// </summary>
        public static bool IsServer(uint productType)
        {
            return productType != 1;
        }

        /// <summary>
        /// The GUID between the braces of a volume name such as "\\?\Volume{...}\"; Guid.Empty
        /// when there is none.
        /// </summary>
        public static Guid GetVolumeIDFromVolumeName(string volumeName)
        {
            var start = volumeName?.IndexOf('{') ?? -1;
            var end = start < 0 ? -1 : volumeName.IndexOf('}', start);
            return end < 0 ? Guid.Empty : new Guid(volumeName.Substring(start, end - start + 1));
        }

        /// <summary>
        /// Overall percentage when the currentNum-th of count items (counted from 1) is progress
        /// percent done.
        /// </summary>
        public static int CalcCurrentProgress(int progress, int currentNum, int count)
        {
            return count > 0 ? ((currentNum - 1) * 100 + progress) / count : progress;
        }

        /// <summary>
        /// The value of the key in the section of an INI file (boot.ini and the like) as
        /// GetPrivateProfileString reads it: names compared without case, the value trimmed and
        /// taken out of its quotes, at most size - 1 characters; null when the file, section or
        /// key is missing.
        /// </summary>
        public static string ReadIniEntry(string file, string section, string key, int size)
        {
            if (!File.Exists(file))
                return null;

            string current = null;
            foreach (var rawLine in File.ReadAllLines(file, System.Text.Encoding.Default))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                var eq = line.IndexOf('=');
                if (eq <= 0 || !string.Equals(current, section, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    continue;

                var value = line.Substring(eq + 1).Trim();
                if (value.Length > 1 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                    value = value.Substring(1, value.Length - 2);
                return value.Length < size ? value : value.Substring(0, Math.Max(0, size - 1));
            }
            return null;
        }

        public static T GetNonPublicField<T>(string fieldName, object obj)
        {
            return (T)FindNonPublicField(fieldName, obj).GetValue(obj);
        }

        public static void SetNonPublicField(string fieldName, object obj, object value)
        {
            FindNonPublicField(fieldName, obj).SetValue(obj, value);
        }

        /// <summary>
        /// Searches the object's type and then its base types, since private fields are declared
        /// on one type only.
        /// </summary>
        private static FieldInfo FindNonPublicField(string fieldName, object obj)
        {
            for (var type = obj.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(obj.GetType().FullName, fieldName);
        }

        #region Windows

        public static bool IsWindow(Process process)
        {
            return NativeMethods.IsWindow(process.MainWindowHandle);
        }

        /// <summary>
        /// Restores the main window of the process if it is minimized and brings it to the front.
        /// </summary>
        public static void SetForegroundProcessMainWindow(Process process)
        {
            var handle = process.MainWindowHandle;
            if (NativeMethods.IsIconic(handle))
                NativeMethods.ShowWindow(handle, NativeMethods.SW_RESTORE);
            NativeMethods.SetForegroundWindow(handle);
        }

        /// <summary>
        /// The handle returned is not owned: disposing it leaves the window alone. Without user32
        /// the windows are the Windows Forms controls: the child of the parent (after
        /// hwndChildAfter) whose window class (CreateParams.ClassName) and text match.
        /// </summary>
        public static SafeNativeHandle FindWindow(HandleRef hwndParent, HandleRef hwndChildAfter, string className, string windowName)
        {
            if (HasUser32)
                return new SafeNativeHandle(NativeMethods.FindWindowEx(hwndParent, hwndChildAfter, className, windowName), false);
            var children = Control.FromHandle(hwndParent.Handle)?.Controls.Cast<Control>() ?? Enumerable.Empty<Control>();
            var after = Control.FromHandle(hwndChildAfter.Handle);
            if (after != null)
                children = children.SkipWhile(c => c != after).Skip(1);
            var window = children.FirstOrDefault(c => (className == null || WindowClassName(c) == className) && (windowName == null || c.Text == windowName));
            return new SafeNativeHandle(window?.Handle ?? IntPtr.Zero, false);
        }

        private static string WindowClassName(Control control)
        {
            var createParams = typeof(Control).GetProperty("CreateParams", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((CreateParams)createParams.GetValue(control)).ClassName;
        }

        /// <summary>The window's bounds on the screen; without user32, those of its control.</summary>
        public static bool GetWindowRect(SafeHandle hWnd, ref NativeMethods.RECT rect)
        {
            if (HasUser32)
                return NativeMethods.GetWindowRect(hWnd, ref rect);
            var control = Control.FromHandle(hWnd.DangerousGetHandle());
            if (control == null)
                return false;
            var bounds = control.Parent?.RectangleToScreen(control.Bounds) ?? control.Bounds;
            rect = new NativeMethods.RECT { left = bounds.Left, top = bounds.Top, right = bounds.Right, bottom = bounds.Bottom };
            return true;
        }

        /// <summary>The key's scan code (set 1, as a US keyboard has it); 0 for a key without one.</summary>
        public static int GetScanCode(uint virtualKey)
        {
            if (HasUser32)
                return (int)NativeMethods.MapVirtualKey(virtualKey, NativeMethods.MAPVK_VK_TO_VSC);
            return ScanCodes.Value.TryGetValue((Keys)virtualKey, out var code) ? code : 0;
        }

        /// <summary>Windows has user32; Mono elsewhere has none of these calls.</summary>
        private static bool HasUser32 => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static readonly Lazy<Dictionary<Keys, int>> ScanCodes = new Lazy<Dictionary<Keys, int>>(() =>
        {
            var codes = new Dictionary<Keys, int>
            {
                [Keys.Escape] = 0x01, [Keys.Back] = 0x0E, [Keys.Tab] = 0x0F, [Keys.Enter] = 0x1C, [Keys.Space] = 0x39,
                [Keys.ControlKey] = 0x1D, [Keys.LControlKey] = 0x1D, [Keys.RControlKey] = 0x1D,
                [Keys.ShiftKey] = 0x2A, [Keys.LShiftKey] = 0x2A, [Keys.RShiftKey] = 0x36,
                [Keys.Menu] = 0x38, [Keys.LMenu] = 0x38, [Keys.RMenu] = 0x38, [Keys.CapsLock] = 0x3A, [Keys.F11] = 0x57, [Keys.F12] = 0x58,
                [Keys.Home] = 0x47, [Keys.Up] = 0x48, [Keys.PageUp] = 0x49, [Keys.Left] = 0x4B, [Keys.Right] = 0x4D,
                [Keys.End] = 0x4F, [Keys.Down] = 0x50, [Keys.PageDown] = 0x51, [Keys.Insert] = 0x52, [Keys.Delete] = 0x53,
            };
            // The rows of letters and digits, and F1 to F10, have consecutive codes.
            foreach (var row in new[] { Tuple.Create("1234567890", 0x02), Tuple.Create("QWERTYUIOP", 0x10), Tuple.Create("ASDFGHJKL", 0x1E), Tuple.Create("ZXCVBNM", 0x2C) })
                for (var i = 0; i < row.Item1.Length; i++)
                    codes[(Keys)row.Item1[i]] = row.Item2 + i;
            for (var i = 0; i < 10; i++)
                codes[Keys.F1 + i] = 0x3B + i;
            return codes;
        });

        #endregion
    }
}
