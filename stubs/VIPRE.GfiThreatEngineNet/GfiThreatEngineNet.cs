// Stands in for the VIPRE anti-virus engine SDK (VIPRE.GfiThreatEngineNet). The engine works on a
// definitions folder, a quarantine folder and a logs folder given to InitEngine. Its definitions
// are the core (vcore.dll: in the stand-in, this assembly) with DefVer.txt ("<n>, <xml date>, ...")
// and signatures.txt (threat name, tab, hex bytes). Its update source is the definitions set it
// ships, vipre-definitions/ beside this assembly (no network): an update is needed while the
// installed DefVer.txt is missing or older, and DoUpdate installs that set. ScanBuffer looks for
// each signature's bytes in the buffer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace VIPRE
{
    /// <summary>One finding: hr 0 (S_OK) is a detection of virusName.</summary>
    public class ThreatScanResult
    {
        public int hr;
        public string virusName;
    }

    public class GfiThreatEngineNet : IDisposable
    {
        private const string CoreFile = "vcore.dll";
        private const string VersionFile = "DefVer.txt";
        private const string SignatureFile = "signatures.txt";

        private string definitionsPath;
        private List<KeyValuePair<string, byte[]>> signatures;

        private static string UpdateSource
        {
            get
            {
                var asm = typeof(GfiThreatEngineNet).Assembly;
                string dll = asm.Location;
                if (Uri.TryCreate(asm.CodeBase, UriKind.Absolute, out var uri) && uri.IsFile) dll = uri.LocalPath;
                return Path.Combine(Path.GetDirectoryName(dll) ?? ".", "vipre-definitions");
            }
        }

        /// <summary>
        /// Makes the three folders and loads the installed definitions; with checkCore the core must
        /// be installed already.
        /// </summary>
        internal void InitEngine(string definitionsPath, string quarantinePath, string logsPath, bool checkCore)
        {
            Directory.CreateDirectory(definitionsPath);
            Directory.CreateDirectory(quarantinePath);
            Directory.CreateDirectory(logsPath);
            if (checkCore && !File.Exists(Path.Combine(definitionsPath, CoreFile)))
                throw new FileNotFoundException("The anti-virus core is not installed.", Path.Combine(definitionsPath, CoreFile));
            this.definitionsPath = definitionsPath;
            LoadSignatures();
        }

        public bool IsNeedUpdate()
        {
            Initialized();
            DateTime? installed = DefinitionsDate(definitionsPath);
            DateTime? available = DefinitionsDate(UpdateSource);
            return available != null && (installed == null || installed < available);
        }

        public bool DoUpdate()
        {
            Initialized();
            if (DefinitionsDate(UpdateSource) == null) return false;
            foreach (var file in Directory.GetFiles(UpdateSource))
                File.Copy(file, Path.Combine(definitionsPath, Path.GetFileName(file)), true);
            File.Copy(typeof(GfiThreatEngineNet).Assembly.Location, Path.Combine(definitionsPath, CoreFile), true);
            LoadSignatures();
            return true;
        }

        /// <summary>One result per signature found in the first length bytes; none for a clean buffer.</summary>
        public List<ThreatScanResult> ScanBuffer(string name, byte[] buffer, uint length)
        {
            Initialized();
            int count = (int)Math.Min(length, (uint)buffer.Length);
            return signatures.Where(s => Contains(buffer, count, s.Value))
                .Select(s => new ThreatScanResult { hr = 0, virusName = s.Key })
                .ToList();
        }

        public void Dispose()
        {
            signatures = null;
        }

        private void Initialized()
        {
            if (definitionsPath == null) throw new InvalidOperationException("The engine is not initialized.");
        }

        private void LoadSignatures()
        {
            signatures = new List<KeyValuePair<string, byte[]>>();
            string file = Path.Combine(definitionsPath, SignatureFile);
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                if (line.Length == 0 || line[0] == '#') continue;
                var parts = line.Split('\t');
                var bytes = Enumerable.Range(0, parts[1].Length / 2)
                    .Select(i => byte.Parse(parts[1].Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
                signatures.Add(new KeyValuePair<string, byte[]>(parts[0], bytes));
            }
        }

        private static DateTime? DefinitionsDate(string folder)
        {
            string file = Path.Combine(folder, VersionFile);
            if (!File.Exists(file)) return null;
            var fields = File.ReadAllText(file).Split(new[] { ", " }, StringSplitOptions.None);
            return fields.Length > 1 ? XmlConvert.ToDateTime(fields[1].Trim(), XmlDateTimeSerializationMode.Utc) : (DateTime?)null;
        }

        private static bool Contains(byte[] buffer, int count, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= count; i++)
            {
                int j = 0;
                while (j < pattern.Length && buffer[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return true;
            }
            return false;
        }
    }
}
