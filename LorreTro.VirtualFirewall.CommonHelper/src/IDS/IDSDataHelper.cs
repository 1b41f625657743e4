/*
 * Looks up the description of an IDS event by its generation and signature ids in text map files
 * kept in a subdirectory of a given directory. GetIDSData picks one of two files by generation id
 * and reads it line by line. Each line goes to a parser that splits it on "||" into an
 * IDSEventDescription, and the first match ends the scan. CompileURL turns the reference fields of
 * signature entries into web addresses. Each call reopens and rescans the file, and the directory
 * path is the only state kept.
 */
using System;
using System.IO;

namespace LorreTro.VirtualFirewall.CommonHelper.IDS
{
    public class IDSDataHelper
    {
        public const string IDSSidMessagesFileName = "sid-msg.map";
        public const string IDSGenMessagesFileName = "gen-msg.map";
        public const string IDSSubdirName = @"snort";

        /// <summary>
        /// Set once in the constructor to the given directory joined with IDSSubdirName; both map
        /// files are looked up there.
        /// </summary>
        string _MessagesDirectoryPath= string.Empty;

        public IDSDataHelper(string messagesDirectoryPath)
        {
            _MessagesDirectoryPath = Path.Combine(messagesDirectoryPath, IDSSubdirName);
        }

        /// <summary>
        /// Returns null when no line matches. The StreamReader is opened outside the try, so a
        /// missing or unreadable file throws to the caller. Any exception from reading or parsing a
        /// single line is swallowed and that line is skipped.
        /// </summary>
        public IDSEventDescription GetIDSData(long generationId, long signatureId)
        {
            IDSEventDescription data = null;

            // Only generation 1 entries are read from the signature file; every other generation
            // is searched in the generator file, which carries both ids on each line.
            if (generationId != 1)
            {
                using (StreamReader sr = new StreamReader(Path.Combine(_MessagesDirectoryPath, IDSGenMessagesFileName)))
                {
                    while (sr.Peek() >= 0)
                    {
                        try
                        {
                            string str = sr.ReadLine();
                            IDSEventDescription tempData = ParseGenMessageData(str);
                            // A line with fewer than two fields parses to null and is passed over.
                            if (tempData != null)
                                if (tempData.SignatureId == signatureId && tempData.GenerationId == generationId)
                                {
                                    data = tempData;
                                    break;
                                }
                        }
                        catch { }
                    }
                }
            }
            else
            {
                using (StreamReader sr = new StreamReader(Path.Combine(_MessagesDirectoryPath, IDSSidMessagesFileName)))
                {
                    while (sr.Peek() >= 0)
                    {
                        try
                        {
                            string str = sr.ReadLine();

                            IDSEventDescription tempData = ParseSidMessageData(str);
                            // A null result from the parser throws here and is dropped by the
                            // catch, so such lines are skipped too.
                            if (tempData.SignatureId == signatureId)
                            {
                                data = tempData;
                                // Signature-file lines carry no generation field, so the requested
                                // id is copied onto the result.
                                tempData.GenerationId = generationId;
                                break;
                            }

                        }
                        catch { }
                    }
                }
            }

            return data;
        }

        private IDSEventDescription ParseSidMessageData(string message)
        {
            IDSEventDescription idsData = null;
            // For example "1000||Some text||cve,2000-0001" gives SignatureId 1000, Description
            // "Some text" and one reference built from "cve,2000-0001". Empty fields from doubled
            // separators are dropped before indexing.
            string[] parts = message.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 1)
            {
                idsData = new IDSEventDescription();
                idsData.SignatureId = long.Parse(parts[0]);
                idsData.Description = parts[1].Trim();
                for (int i=2; i<parts.Length; i++)
                {
                    // Each field from the third on is read as a "type,value" reference.
                    idsData.URLsList.Add(CompileURL(parts[i]));
                }
            }

            return idsData;
        }

        private IDSEventDescription ParseGenMessageData(string message)
        {
            IDSEventDescription idsData = null;

            string[] parts = message.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 1)
            {
                idsData = new IDSEventDescription();
                // Expected layout is generation||signature||text, so "3||5||text" gives generation
                // 3 and signature 5.
                idsData.GenerationId = long.Parse(parts[0]);
                idsData.SignatureId = long.Parse(parts[1]);
                idsData.Description = parts[2].Trim();
            }

            return idsData;
        }

        private string CompileURL(string urlMetadata)
        {
            string url = string.Empty;

            // Gives an empty string when the metadata has fewer than two comma-separated fields;
            // fields after the second are ignored.
            string[] parts = urlMetadata.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 1)
            {
                // Only spaces are trimmed and the type is lower-cased, so " CVE" matches; the
                // value in parts[1] is inserted untrimmed.
                string type = parts[0].Trim(new char[] { ' ' }).ToLower();
                switch (type)
                {
                    case "bugtraq":
                        url = string.Format("http://www.securityfocus.com/bid/{0}", parts[1]);
                        break;
                    case "cve":
                        url = string.Format("http://cve.mitre.org/cgi-bin/cvename.cgi?name={0}", parts[1]);
                        break;
                    case "arachnids":
                        url = string.Format("http://www.whitehats.com/info/IDS{0}", parts[1]);
                        break;
                    case "osvdb":
                        url = string.Format("http://osvdb.org/show/osvdb/{0}", parts[1]);
                        break;
                    case "mcafee":
                        url = string.Format("http://vil.nai.com/vil/content/v_{0}", parts[1]);
                        break;
                    case "nessus":
                        url = string.Format("http://cgi.nessus.org/plugins/dump.php3?id={0}", parts[1]);
                        break;
                    case "url":
                        url = string.Format("http://{0}", parts[1]);
                        break;
                    case "msb":
                        url = string.Format("http://technet.microsoft.com/en-us/security/bulletin/{0}", parts[1]);
                        break;
                    // An unknown type keeps the whole metadata text as it is.
                    default:
                        url = urlMetadata;
                        break;
                }
            }

            return url;
        }

    }
}
