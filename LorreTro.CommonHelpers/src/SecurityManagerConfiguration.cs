/*
 * Loads an XML configuration file and keeps references to its settings node and its optional
 * template-rules node. GetTemplateRules parses Rule children, and the string indexer reads and
 * writes key/value setting elements. Every write saves the whole document back to disk. The
 * constructor loads the file at once. Reload and Dispose clear the node references, and after
 * Dispose the indexer throws because the settings node is null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.CommonHelpers
{
    public class SecurityManagerConfiguration : IDisposable
    {
        const string templateRulesNodeName = "TemplateRules";
        const string settingsNodeName = "settings";
        const string keyAttributeName = "key";
        const string valueAttributeName = "value";
        /// <summary>
        /// The root is matched by exact, case-sensitive name, while the nodes under it are matched
        /// case-insensitively.
        /// </summary>
        const string configurationNodeName = "configuration";
        const string settingElementName = "setting";

        string ConfigFilePath = string.Empty;
        XmlDocument configurationFile;
        XmlNode SettingsNode;
        XmlNode TemplateRulesNode;

        internal SecurityManagerConfiguration(string configFilePath)
        {
            ConfigFilePath = configFilePath;
            InitializeConfigData();
        }

        public void Reload()
        {
            // Clearing first matters because the search loop stops as soon as both nodes are
            // non-null. Stale nodes from the old document would cut the new search short.
            ClearData();
            InitializeConfigData();
        }

        private void InitializeConfigData()
        {
            configurationFile = new XmlDocument();
            // Load throws on a missing file or malformed XML, and the exception leaves the
            // constructor or Reload unhandled.
            configurationFile.Load(this.ConfigFilePath);

            XmlNode configurationNode = null;
            foreach (XmlNode node in configurationFile.ChildNodes)
            {
                if (node.Name == configurationNodeName)
                {
                    configurationNode = node;
                    break;
                }
            }

            if (configurationNode != null)
            {
                // The loop stops once both nodes are found. Until then a later duplicate replaces
                // an earlier one. For example, with TemplateRules, TemplateRules, settings, the
                // second TemplateRules is kept.
                foreach (XmlNode node in configurationNode.ChildNodes)
                {
                    if (string.Compare(node.Name, templateRulesNodeName, true) == 0)
                    {
                        TemplateRulesNode = node;
                        if (SettingsNode != null)
                            break;
                        else
                            continue;
                    }
                    if (string.Compare(node.Name, settingsNodeName, true) == 0)
                    {
                        SettingsNode = node;
                        if (TemplateRulesNode != null)
                            break;
                    }
                }

                // A missing TemplateRules node is allowed, but a missing settings node makes the
                // file invalid.
                if (SettingsNode == null)
                    throw new Exception(string.Format("Invalid configuration file (\"{0}\" node not found).", settingsNodeName));
            }
            else
                throw new Exception(string.Format("Invalid configuration file (\"{0}\" node not found).", configurationNodeName));
        }

        public List<Rule> GetTemplateRules()
        {
            List<Rule> rules = new List<Rule>();
            try
            {
                if (TemplateRulesNode != null)
                {
                    foreach (XmlNode node in TemplateRulesNode.ChildNodes)
                    {
                        if (string.Compare(node.Name, "Rule", true) == 0)
                        {
                            Rule rule = Rule.GetFromXmlNode(node);
                            rules.Add(rule);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If a Rule fails to parse and the policy does not ask for a rethrow, the rules
                // parsed before the failure are returned. With no TemplateRules node, the list is
                // empty.
                if (ExceptionPolicy.HandleException(ex))
                    throw;
            }
            return rules;
        }

        /// <summary>
        /// Keys compare case-insensitively. Every element child of the settings node is expected to carry
        /// both "key" and "value" attributes.
        /// </summary>
        public string this[string indexer]
        {
            get
            {
                string value = null;
                // The scan does not stop at the first match, so the last matching element wins.
                // Non-element children such as comments are skipped before their attributes are
                // read.
                foreach (XmlNode node in SettingsNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && string.Compare(node.Attributes[keyAttributeName].Value, indexer, true) == 0)
                        value = node.Attributes[valueAttributeName].Value;
                }

                return value;
            }
            set
            {
                XmlNode found = null;
                foreach (XmlNode node in SettingsNode.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && string.Compare(node.Attributes[keyAttributeName].Value, indexer, true) == 0)
                        found = node;
                }
                // A new setting element stores the key exactly as given, which keeps the caller's
                // casing.
                if (found == null)
                {
                    XmlElement child = configurationFile.CreateElement(settingElementName);
                    child.SetAttribute(keyAttributeName, indexer);
                    child.SetAttribute(valueAttributeName, value);
                    SettingsNode.AppendChild(child);
                }
                else
                {
                    ((XmlElement)found).SetAttribute(valueAttributeName, value);
                }
                // The read-only flag is removed and the other attributes are kept. For example,
                // ReadOnly|Archive becomes Archive, so that Save can overwrite the file.
                FileInfo cfgFileInfo = new FileInfo(ConfigFilePath);
                //unset readonly attribute
                if ((cfgFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    FileAttributes attrs = cfgFileInfo.Attributes & (~FileAttributes.ReadOnly);
                    File.SetAttributes(ConfigFilePath, attrs);
                }
                configurationFile.Save(ConfigFilePath);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only references are released, and the file is not written here.
            ClearData();
        }

        private void ClearData()
        {
            configurationFile = null;
            TemplateRulesNode = null;
            SettingsNode = null;
        }

        #endregion
    }
}
