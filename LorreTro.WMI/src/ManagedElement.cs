using System.Management;

namespace LorreTro.WMI
{
    /// <summary>
    /// Base for WMI wrappers. Properties are read late-bound through DynamicManagementObject, so a
    /// misspelled name fails only at run time.
    /// </summary>
    public abstract class ManagedElement
    {
        protected internal dynamic Dmo;

        protected ManagedElement(ManagementObject wmiInstance)
        {
            Dmo = new DynamicManagementObject(wmiInstance);
        }

        public string ElementName
        {
            // The "as" cast yields null when the property is missing or holds a value that is not
            // a string.
            get { return Dmo.ElementName as string; }
        }
        public string Description
        {
            get { return Dmo.Description as string; }
        }
        public string Caption
        {
            get { return Dmo.Caption as string; }
        }


        /// <summary>
        /// These mirror the standard WMI system properties that every instance carries.
        /// </summary>
        protected internal string __CLASS
        {
            get { return Dmo.__CLASS as string; }
        }
        protected internal string[] __DERIVATION
        {
            get { return Dmo.__DERIVATION as string[]; }
        }
        protected internal string __DYNASTY
        {
            get { return Dmo.__DYNASTY as string; }
        }
        protected internal int __GENUS
        {
            // The direct cast throws rather than returning null when the value is null or not an
            // int.
            get { return (int) Dmo.__GENUS; }
        }
        protected internal string __NAMESPACE
        {
            get { return Dmo.__NAMESPACE as string; }
        }
        protected internal string __PATH
        {
            get { return Dmo.__PATH as string; }
        }
        protected internal int __PROPERTY_COUNT
        {
            get { return (int) Dmo.__PROPERTY_COUNT; }
        }
        protected internal string __RELPATH
        {
            get { return Dmo.__RELPATH as string; }
        }
        protected internal string __SERVER
        {
            get { return Dmo.__SERVER as string; }
        }
        protected internal string __SUPERCLASS
        {
            get { return Dmo.__SUPERCLASS as string; }
        }
    }
}
