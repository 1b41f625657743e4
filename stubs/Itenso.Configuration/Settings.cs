// Stands in for Itenso.Configuration: settings that bind a name to a field or property of an object,
// and the settings sets (ApplicationSettings, FormSettings) that load those values from and save them
// to a plain XML file, one section a set:
//   <settings><section name="..."><setting name="...">value</setting></section></settings>
// The file is <roaming application data>/<program name>/user.settings.xml unless FileName says
// otherwise. Values are written with the invariant culture through the member type's TypeConverter.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Itenso.Configuration
{
    /// <summary>A named value kept between sessions, read from and written to a member of an object.</summary>
    public abstract class Setting
    {
        protected const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        protected Setting(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            Name = name;
        }

        public string Name { get; }

        /// <summary>The member's current value.</summary>
        public abstract object Value { get; set; }

        public abstract Type ValueType { get; }

        protected static T FindMember<T>(Type type, Func<Type, T> find) where T : MemberInfo
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var member = find(t);
                if (member != null)
                    return member;
            }
            return null;
        }
    }

    /// <summary>A setting bound to a field (of any access) of the component.</summary>
    public class FieldSetting : Setting
    {
        private readonly FieldInfo _field;

        public FieldSetting(string name, object component, string fieldName) : base(name)
        {
            Component = component ?? throw new ArgumentNullException(nameof(component));
            FieldName = fieldName;
            _field = FindMember(component.GetType(), t => t.GetField(fieldName, MemberFlags | BindingFlags.DeclaredOnly))
                     ?? throw new ArgumentException($"{component.GetType().FullName} has no field {fieldName}", nameof(fieldName));
        }

        public object Component { get; }

        public string FieldName { get; }

        public override object Value
        {
            get => _field.GetValue(Component);
            set => _field.SetValue(Component, value);
        }

        public override Type ValueType => _field.FieldType;
    }

    /// <summary>
    /// A setting bound to a property of the component. Without a name it is named after the
    /// property, prefixed by the component's Name when it is a named control.
    /// </summary>
    public class PropertySetting : Setting
    {
        private readonly PropertyInfo _property;

        public PropertySetting(object component, string propertyName)
            : this(DefaultName(component, propertyName), component, propertyName)
        {
        }

        public PropertySetting(string name, object component, string propertyName) : base(name)
        {
            Component = component ?? throw new ArgumentNullException(nameof(component));
            PropertyName = propertyName;
            _property = FindMember(component.GetType(), t => t.GetProperty(propertyName, MemberFlags | BindingFlags.DeclaredOnly))
                        ?? throw new ArgumentException($"{component.GetType().FullName} has no property {propertyName}", nameof(propertyName));
        }

        public object Component { get; }

        public string PropertyName { get; }

        public override object Value
        {
            get => _property.GetValue(Component, null);
            set => _property.SetValue(Component, value, null);
        }

        public override Type ValueType => _property.PropertyType;

        private static string DefaultName(object component, string propertyName) =>
            component is Control control && !string.IsNullOrEmpty(control.Name) ? control.Name + "." + propertyName : propertyName;
    }

    public class SettingCollection : Collection<Setting>
    {
    }

    /// <summary>A set of settings kept in one section of the settings file.</summary>
    public class ApplicationSettings
    {
        private string _fileName;

        public ApplicationSettings(string sectionName)
        {
            if (string.IsNullOrEmpty(sectionName))
                throw new ArgumentNullException(nameof(sectionName));
            SectionName = sectionName;
        }

        /// <summary>A section named after the type (the object itself when it is a Type).</summary>
        public ApplicationSettings(object obj)
            : this(obj is Type type ? type.FullName : (obj ?? throw new ArgumentNullException(nameof(obj))).GetType().FullName)
        {
        }

        public string SectionName { get; }

        public SettingCollection Settings { get; } = new SettingCollection();

        /// <summary>The settings file; by default user.settings.xml in the program's roaming folder.</summary>
        public string FileName
        {
            get => _fileName ?? DefaultFileName();
            set => _fileName = value;
        }

        /// <summary>
        /// Gives each setting the value stored under its name. Settings with no stored value, or a
        /// value their member cannot take, keep their current value; a missing or unreadable file
        /// changes nothing.
        /// </summary>
        public virtual void Load()
        {
            var section = ReadDocument()?.Root?.Elements("section").FirstOrDefault(s => (string)s.Attribute("name") == SectionName);
            if (section == null)
                return;
            foreach (var setting in Settings)
            {
                var element = section.Elements("setting").LastOrDefault(s => (string)s.Attribute("name") == setting.Name);
                if (element == null)
                    continue;
                try
                {
                    if ((bool?)element.Attribute("null") == true)
                    {
                        if (!setting.ValueType.IsValueType)
                            setting.Value = null;
                    }
                    else if (setting.ValueType == typeof(string))
                        setting.Value = element.Value;
                    else
                        setting.Value = TypeDescriptor.GetConverter(setting.ValueType).ConvertFromInvariantString(element.Value);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is NotSupportedException
                                           || ex is InvalidOperationException || ex is TargetInvocationException || ex is OverflowException)
                {
                    // A value the member cannot take leaves the member as it is.
                }
            }
        }

        /// <summary>Writes every setting's current value to this set's section; other sections stay.</summary>
        public virtual void Save()
        {
            var document = ReadDocument() ?? new XDocument(new XElement("settings"));
            if (document.Root == null || document.Root.Name != "settings")
                document = new XDocument(new XElement("settings"));
            var section = document.Root.Elements("section").FirstOrDefault(s => (string)s.Attribute("name") == SectionName);
            if (section == null)
            {
                section = new XElement("section", new XAttribute("name", SectionName));
                document.Root.Add(section);
            }
            foreach (var setting in Settings)
            {
                object value = setting.Value;
                var element = new XElement("setting", new XAttribute("name", setting.Name));
                if (value == null)
                    element.Add(new XAttribute("null", true));
                else if (value is string text)
                    element.Value = text;
                else
                {
                    var converter = TypeDescriptor.GetConverter(setting.ValueType);
                    if (!converter.CanConvertTo(typeof(string)) || !converter.CanConvertFrom(typeof(string)))
                        continue;
                    element.Value = converter.ConvertToInvariantString(value) ?? string.Empty;
                }
                section.Elements("setting").Where(s => (string)s.Attribute("name") == setting.Name).Remove();
                section.Add(element);
            }
            string fileName = FileName;
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            document.Save(fileName);
        }

        private XDocument ReadDocument()
        {
            string fileName = FileName;
            if (!File.Exists(fileName))
                return null;
            try
            {
                return XDocument.Load(fileName);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static string DefaultFileName()
        {
            string program = Assembly.GetEntryAssembly()?.GetName().Name
                             ?? Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), program, "user.settings.xml");
        }
    }

    /// <summary>
    /// The settings of a form, in a section named after the form's type: loaded when the form
    /// loads, saved when it has closed (unless SaveOnClose is off; then the caller saves).
    /// </summary>
    public class FormSettings : ApplicationSettings
    {
        public FormSettings(Form form) : base((object)(form ?? throw new ArgumentNullException(nameof(form))).GetType())
        {
            Form = form;
            form.Load += (s, e) => Load();
            form.FormClosed += (s, e) =>
            {
                if (SaveOnClose)
                    Save();
            };
        }

        public Form Form { get; }

        public bool SaveOnClose { get; set; } = true;
    }
}

namespace Itenso.Configuration.WindowsForms
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}
