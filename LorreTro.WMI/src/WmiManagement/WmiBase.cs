/*
 * Looks up the input and output parameter names of a WMI method and caches the result in one
 * static collection shared by all derived types. On a miss it creates the class through WmiHelper,
 * reads the method data and stores a WmiMethodInfo of name lists. Later calls with the same key
 * return that stored object. Derived types supply a string indexer for property values.
 */
using System;
using System.Collections;
using System.Management;

namespace LorreTro.WMI.WmiManagement
{
    /// <summary>
    /// Base WMI class
    /// </summary>
    public abstract class WmiBase
    {
        #region Cache

        /// <summary>
        /// Static, so one cache serves every caller for the process lifetime; the code here only
        /// adds entries.
        /// </summary>
        private static readonly WmiMethodInfoCollection MethodCache = new WmiMethodInfoCollection();

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets information about input parameters of method
        /// </summary>
        /// <param name="scope">Management scope</param>
        /// <param name="methodName">Method name</param>
        /// <param name="className">WMI class path name</param>
        /// <returns>Input parameters (<see cref="WmiMethodInfo.InParameters"/> property) or null if method has no in arguments</returns>
        public static WmiMethodInfo GetMethodInfo(ManagementScope scope, string methodName, ManagementPath className)
        {
            if (methodName == null) throw new ArgumentNullException("methodName");
            if (className == null) throw new ArgumentNullException("className");

            WmiMethodInfo methodInfo = null;
            // For example, method "Create" on path "root\cimv2:Win32_Process" gives the key
            // "Createroot\cimv2:Win32_Process".
            string cacheKey = methodName + className.Path;
            if (MethodCache.Contains(cacheKey))
            {
                methodInfo = (WmiMethodInfo)MethodCache.Get(cacheKey);
            }
            if (methodInfo == null)
            {
                var mClass = WmiHelper.CreateManagementClass(scope, className);
                MethodData method;
                try
                {
                    method = mClass.Methods[methodName];
                }
                catch (Exception ex)
                {
                    // Any failure reading the method is rethrown as MethodAccessException naming
                    // the class, with the original as inner exception.
                    throw new MethodAccessException(string.Format("The method \"{0}\" is not implemented in the class {1}.", methodName, className.ClassName), ex);
                }
                // A parameter list left null means the method has no parameters in that direction.
                methodInfo = new WmiMethodInfo { IsVoid = method.OutParameters == null };
                if (method.OutParameters != null)
                {
                    methodInfo.OutParameters = new ArrayList();
                    foreach (PropertyData param in method.OutParameters.Properties)
                        methodInfo.OutParameters.Add(param.Name);
                }
                if (method.InParameters != null)
                {
                    methodInfo.InParameters = new ArrayList();
                    foreach (PropertyData param in method.InParameters.Properties)
                        methodInfo.InParameters.Add(param.Name);
                }
                // Added only after both lists are filled, so later cache hits get the complete
                // object.
                MethodCache.Add(cacheKey, methodInfo);
            }
            return methodInfo;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets property value
        /// </summary>
        /// <param name="propertyName">Property name</param>
        public abstract object this[string propertyName] { get; set; }

        #endregion
    }
}
