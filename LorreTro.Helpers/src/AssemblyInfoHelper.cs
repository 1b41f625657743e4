using System;
using System.Reflection;

namespace LorreTro.Helpers
{
    /// <summary>
    /// Reads the product and version of the assembly that declares a type.
    /// </summary>
    public class AssemblyInfoHelper
    {
        private readonly Assembly _assembly;

        public AssemblyInfoHelper(Type type)
        {
            _assembly = type.Assembly;
        }

        public string Product
        {
            get
            {
                var attribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyProductAttribute));
                return attribute?.Product;
            }
        }

        public string AssemblyVersion
        {
            get { return _assembly.GetName().Version.ToString(); }
        }
    }
}
