// Stands in for the Sophos Anti-Virus Interface engine (SAVI.dll, the COM server the installer puts in
// SAV\ beside the services), as the antivirus engine wrapper (LorreTro.VirtualFirewall.Antivirus,
// Anti.CAntivir) drives it: Initialise loads the virus data, SweepStream sweeps one named stream and
// gives one result per threat found in it, Terminate unloads. The virus data is SAV/signatures.txt
// beside this assembly (threat name, tab, hex bytes; the VIPRE stand-in's list, shared): a stream
// holding a signature's bytes anywhere is infected with that threat.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SAVI
{
    /// <summary>One threat found in a swept stream.</summary>
    public class SweepResult
    {
        public string VirusName { get; internal set; }
    }

    public class Savi
    {
        public const int SOPHOS_S_OK = 0;
        /// <summary>E_FAIL: the virus data could not be loaded.</summary>
        public const int SOPHOS_E_FAIL = unchecked((int)0x80004005);

        private const string DataFile = "signatures.txt";
        private List<KeyValuePair<string, byte[]>> signatures;

        private static string VirusDataFolder
        {
            get
            {
                var asm = typeof(Savi).Assembly;
                string dll = asm.Location;
                if (Uri.TryCreate(asm.CodeBase, UriKind.Absolute, out var uri) && uri.IsFile) dll = uri.LocalPath;
                return Path.Combine(Path.GetDirectoryName(dll) ?? ".", "SAV");
            }
        }

        public int Initialise()
        {
            string file = Path.Combine(VirusDataFolder, DataFile);
            if (!File.Exists(file)) return SOPHOS_E_FAIL;
            signatures = File.ReadAllLines(file)
                .Where(line => line.Length > 0 && line[0] != '#')
                .Select(line => line.Split('\t'))
                .Select(parts => new KeyValuePair<string, byte[]>(parts[0], Enumerable.Range(0, parts[1].Length / 2)
                    .Select(i => byte.Parse(parts[1].Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray()))
                .ToList();
            return SOPHOS_S_OK;
        }

        public int Terminate()
        {
            signatures = null;
            return SOPHOS_S_OK;
        }

        /// <summary>Reads the stream to its end; none for a clean one.</summary>
        public List<SweepResult> SweepStream(string streamName, Stream stream)
        {
            if (signatures == null) throw new InvalidOperationException("SAVI is not initialised.");
            var found = new HashSet<string>();
            int keep = Math.Max(0, signatures.Select(s => s.Value.Length).DefaultIfEmpty(0).Max() - 1);
            var buffer = new byte[64 * 1024 + keep];
            int held = 0, read;
            // Each chunk is swept with the tail of the one before, so a signature across two chunks is found.
            while ((read = stream.Read(buffer, held, buffer.Length - held)) > 0)
            {
                int count = held + read;
                foreach (var s in signatures)
                    if (!found.Contains(s.Key) && Contains(buffer, count, s.Value)) found.Add(s.Key);
                held = Math.Min(keep, count);
                Buffer.BlockCopy(buffer, count - held, buffer, 0, held);
            }
            return found.Select(name => new SweepResult { VirusName = name }).ToList();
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
