using System;
using LorreTro.Manager.Tools;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using LorreTro.Helpers;
using LorreTro.Virtualization;
using log4net;

namespace LorreTro.Manager.Interfaces
{
    [DataContract]
    public abstract class TemplateImageSettingsBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string GetTemplateXmlFile()
        {
            return GetTemplateXmlFile(GetType());
        }

        public abstract void Delete();
        public abstract void Rename(String newTemplateName, String newNotes);
        public abstract void FromFile(string fileName);

        public string ToXml()
        {
            var ds = new DataContractSerializer(GetType());

            using (var writer = new StringWriter())
            using (var xtw = new XmlTextWriter(writer){ Formatting = Formatting.Indented})
            {
                ds.WriteObject(xtw, this);
                return writer.GetStringBuilder().ToString();
            }
        }

        #region static members

        protected static string GetTemplateDirByType(Type templateType, string templateName = null, bool createIfNotExist = true)
        {
            var templatesDir = String.Empty;
            if (templateType == typeof(VmTemplateImageSettings))
                templatesDir = ProductInfo.CheckGetTemplatesDir();
            else if (templateType == typeof(VhdTemplateImageSettings))
                templatesDir = ProductInfo.CheckGetVhdTemplatesDir();
            else if (templateType == typeof(IsoTemplateImageSettings))
                templatesDir = ProductInfo.CheckGetIsoTemplatesDir();
            if (!Directory.Exists(templatesDir) & createIfNotExist) Directory.CreateDirectory(templatesDir);
            templatesDir = Path.Combine(templatesDir,templateName??string.Empty);
            if (!Directory.Exists(templatesDir) & createIfNotExist) Directory.CreateDirectory(templatesDir);
            return templatesDir;
        }

        private string GetTemplateXmlPath(string templateName, string templateDir = null)
        {
            templateDir = templateDir ?? templateName;
            return Path.Combine(GetTemplateDirByType(GetType(),templateDir), GetTemplateXmlFile());
        }

        public string CreateXmlFile(string templateName, string templateDir = null)
        {
            var fileName = GetTemplateXmlPath(templateName,templateDir);
            var ds = new DataContractSerializer(GetType());
            using (var fs = File.Open(fileName, FileMode.Create))
            {
                ds.WriteObject(fs, this);
            }
            return fileName;
        }

        private static string[] GetSearchPatterns(Type templateType)
        {
            if (templateType == typeof(VmTemplateImageSettings))
                return new[] { "*.xml" };
            if (templateType == typeof(VhdTemplateImageSettings))
                return new[] { "*.vhd", "*.vhdx" };
            if (templateType == typeof(IsoTemplateImageSettings))
                return new[] { "*.iso" };
            throw new NotSupportedException($"Type '{templateType}' is not supported");
        }

        protected static string[] GetFileSystemFilter(Type templateType)
        {
            var templateDir = GetTemplateDirByType(templateType, null, false);
            if (templateType == typeof(VmTemplateImageSettings))
            {
                var path = Path.Combine(templateDir, "VmTemplate.xml");
                return new[] { path };
            }
            return GetSearchPatterns(templateType).Select(e => Path.Combine(templateDir, e)).ToArray();
        }

        private static TemplateType GetTemplateType(Type templateType)
        {
            if (templateType == typeof(VmTemplateImageSettings))
                return TemplateType.VmTemplate;
            if (templateType == typeof(VhdTemplateImageSettings))
                return TemplateType.VhdTemplate;
            if (templateType == typeof(IsoTemplateImageSettings))
                return TemplateType.IsoTemplate;
            throw new NotSupportedException($"Type '{templateType}' is not supported");
        }

        private static string GetTemplateXmlFile(Type templateType)
        {
            if (templateType == typeof(VmTemplateImageSettings))
                return "VmTemplate.xml";
            throw new NotSupportedException($"Type '{templateType}' is not supported");
        }

        public static IReadOnlyList<T> GetTemplateList<T>(CancellationToken ct)
            where T: TemplateImageSettingsBase, new()
        {
            try
            {
                var templateDir = GetTemplateDirByType(typeof (T));
                var templateList = new List<T>();
                if (typeof (T) == typeof (VmTemplateImageSettings))
                {
                    var templateDirs = Directory.EnumerateDirectories(templateDir).ToArray();
                    ct.ThrowIfCancellationRequested();
                    var xmlFilePathList = new List<string>();
                    foreach (var dirName in templateDirs)
                    {
                        ct.ThrowIfCancellationRequested();
                        string xmlFileName = null;
                        try
                        {
                            if (Directory.Exists(dirName))
                                xmlFileName = new DirectoryInfo(dirName).EnumerateFiles()
                                                                        .Select(fi => fi.Name)
                                                                        .FirstOrDefault(n => String.Compare(n,GetTemplateXmlFile(typeof(T)),StringComparison.OrdinalIgnoreCase) == 0);
                        }
                        catch (Exception ex)
                        {
                            Log.WarnFormat("Get files of directory '{0}' failed. Error: {1}", dirName, ex.Message);
                        }
                        if (!string.IsNullOrEmpty(xmlFileName))
                        {
                            xmlFilePathList.Add(Path.Combine(templateDir, dirName,GetTemplateXmlFile(typeof(T))));
                        }
                    }
                    foreach (var xmlFilePath in xmlFilePathList)
                    {
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            var template = new T();
                            template.FromFile(xmlFilePath);
                            templateList.Add(template);
                        }
                        catch (Exception ex)
                        {
                            var ioex = ex as IOException;
                            if (ioex == null || !ioex.IsInUseViolation())
                                Log.ErrorFormat("Can't deserialize {0} template '{1}'. Error: {2}", GetTemplateType(typeof(T)), xmlFilePath, ErrorHelper.GetDetailedErrorMessage(ex));
                        }
                    }
                }
                else // Vhd/Iso
                {
                    if (Directory.Exists(templateDir))
                    {
                        var filePathes = GetFiles(new DirectoryInfo(templateDir), GetSearchPatterns(typeof(T)), SearchOption.AllDirectories).ToList();
                        foreach (var filePath in filePathes)
                        {
                            ct.ThrowIfCancellationRequested();
                            try
                            {
                                var template = new T();
                                template.FromFile(filePath);
                                templateList.Add(template);
                            }
                            catch (Exception ex)
                            {
                                var ioex = ex as IOException;
                                if (ioex == null || !ioex.IsInUseViolation())
                                    Log.ErrorFormat("Can't deserialize {0} template '{1}'. Error: {2}", GetTemplateType(typeof(T)), filePath, ErrorHelper.GetDetailedErrorMessage(ex));
                            }
                        }
                    }
                }
                return templateList;
            }
            catch (Exception ex)
            {
                var msg = String.Format("Can't get templates of type '{0}'. Error: {1}", GetTemplateType(typeof (T)),
                                        ex.Message);
                if (ex is InvalidOperationException)
                    Log.Warn(msg);
                else
                    Log.Error(msg);
            }
            return new List<T>();
        }

        public static IEnumerable<string> GetFiles(DirectoryInfo dir, string[] searchPatterns, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return searchPatterns.AsParallel().SelectMany(searchPattern => dir.EnumerateFiles(searchPattern, searchOption).Select(f => f.FullName)).Distinct();
        }

        /// <summary>
        /// Copies the <paramref name="diskPath"/> to <paramref name="templateDiskPath"/>.
        /// </summary>
        /// <param name="diskPath">The path of disk object to copy.</param>
        /// <param name="templateDiskPath">The destination path.</param>
        /// <param name="ct">The cancellation token.</param>
        public static void CopyDiskFile(string diskPath, string templateDiskPath, CancellationToken ct)
        {
            FileUtilities.CopyFile(new FileInfo(diskPath), new FileInfo(templateDiskPath),
                                   CopyFileFlags.Default, ct);
        }

        /// <summary>
        /// Moves the <paramref name="diskPath"/> to <paramref name="templateDiskPath"/>.
        /// </summary>
        /// <param name="diskPath">The path of disk object to copy.</param>
        /// <param name="templateDiskPath">The destination path.</param>
        /// <param name="ct">The cancellation token.</param>
        public static void MoveDiskFile(string diskPath, string templateDiskPath, CancellationToken ct)
        {
            FileUtilities.CopyFile(new FileInfo(diskPath),new FileInfo(templateDiskPath),
                                   CopyFileFlags.Default, ct);
            File.Delete(diskPath);
        }

        #endregion
    }
}
