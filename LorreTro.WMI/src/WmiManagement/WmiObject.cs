using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Management;
using System.Diagnostics.CodeAnalysis;

namespace LorreTro.WMI.WmiManagement
{
    /// <summary>
    /// Represents an instance of WMI class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class WmiObject : DynamicObject, IDisposable
    {
        /// <summary>
        /// True only when the constructor created the class wrapper itself; Dispose uses it so a
        /// caller-supplied class is not disposed here.
        /// </summary>
        private readonly bool _wmiClassShouldBeDisposed;

        /// <summary>
        /// Choose WMI object instances using the specified <see cref="ManagementScope"/> and Query string.
        /// </summary>
        /// <param name="scope">
        ///  <see cref="ManagementScope"/> object that defines the WMI namespace on which to perform the WMI query.
        /// </param>
        /// <param name="query">
        /// WQL query statement string with which a <see cref="ManagementObjectSearcher"/> object is to be initialized. 
        /// This query statement can be either Query Language (WQL) or ANSI 89 query language. 
        /// The language type is defined in the QueryLanguage property of the <see cref="ObjectQuery"/> object.
        /// </param>
        /// <returns></returns>
        public static IEnumerable<WmiObject> Query(ManagementScope scope, string query)
        {
            // Results are gathered into a list so enumeration finishes before the searcher is
            // disposed; each element gets its own class wrapper that it disposes.
            var results = new List<WmiObject>();
            using (var selector = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            {
                results.AddRange(selector.Get().Cast<ManagementObject>().Select(obj => new WmiObject(obj)));
            }
            return results;
        }

        /// <summary>
        /// Choose WMI object instances using the specified <see cref="ManagementScope"/> and SELECT Query.
        /// </summary>
        /// <param name="scope">
        ///  <see cref="ManagementScope"/> object that defines the WMI namespace on which to perform the WMI query.
        /// </param>
        /// <param name="query">
        /// SELECT query statement with which a <see cref="ManagementObjectSearcher"/> object is to be initialized. 
        /// Language type is defined by the <see cref="ObjectQuery"/> object.
        /// 
        /// SelectQuery.QueryString is not used, because incorrect query executes and doesn't raise an exception
        /// if after WHERE clause is semicolon
        /// </param>
        /// <returns></returns>
        public static IEnumerable<WmiObject> Query(ManagementScope scope, SelectQuery query)
        {
            var results = new List<WmiObject>();
            // This class wrapper is disposed when this block ends; each returned object gets its
            // own class wrapper that it disposes.
            using (var wmiClass = new WmiClass(scope, query.ClassName))
            using (var selector = new ManagementObjectSearcher(scope, query))
            {
                // ToList-style materialization is needed here because both the class wrapper and
                // the searcher are disposed at the end of the using block.
                results.AddRange(selector.Get().Cast<ManagementObject>().Select(obj => new WmiObject(obj)));
            }
            return results;
        }

        /// <summary>
        /// Retrieve all instances of wmi class
        /// </summary>
        /// <param name="scope">
        ///  <see cref="ManagementScope"/> object that defines the WMI namespace on which to perform the WMI query.
        /// </param>
        /// <param name="wmiClass">
        /// WMI class to retrieve instances from. <see cref="WmiObject.Class"/> of returned instances will reference to this class
        /// </param>
        /// <returns></returns>
        public static IEnumerable<WmiObject> Query(ManagementScope scope, WmiClass wmiClass)
        {
            var results = new List<WmiObject>();
            // Selects all instances by class name only; the caller keeps ownership of the class
            // wrapper, and the returned objects never dispose it.
            using (var selector = new ManagementObjectSearcher(scope, new SelectQuery(wmiClass.Name)))
            {
                results.AddRange(selector.Get().Cast<ManagementObject>().Select(obj => new WmiObject(obj, wmiClass)));
            }
            return results;
        }

        /// <summary>
        /// Gets WMI instance
        /// </summary>
        public ManagementObject Object { get; }

        /// <summary>
        /// Gets WMI class this instance belongs to
        /// </summary>
        public WmiClass Class { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiObject"/> class
        /// </summary>
        /// <param name="obj">WMI class instance on which the WMI object based</param>
        /// <param name="wmiClass">WMI class. Can be null</param>
        public WmiObject(ManagementObject obj, WmiClass wmiClass = null)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            Object = obj;
            if (wmiClass == null)
            {
                // With no class given, a wrapper is built from the instance's own scope and class
                // name, and this object owns it.
                Class = new WmiClass(obj.Scope, obj.ClassPath.ClassName);
                _wmiClassShouldBeDisposed = true;
            }
            else
            {
                Class = wmiClass;
            }
        }

        /// <summary>
        /// Provides the implementation for operations that get property names. Classes derived from the <see cref="T:System.Dynamic.DynamicObject"/> class can override this method to specify dynamic member names.
        /// </summary>
        /// <returns>
        /// The collection of dynamic member names.
        /// </returns>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Member names come from the class definition, not from the instance's current
            // property values.
            return Class.GetDynamicMemberNames();
        }

        /// <summary>
        /// Method determines whether WMI object has specified property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>True if the object has this property; otherwise false</returns>
        public bool ContainProperty(string propertyName)
        {
            // Answers from the class definition, so it reports properties the class declares even
            // if the instance value is null.
            return Class.ContainProperty(propertyName);
        }

        /// <summary>
        /// Provides the implementation for operations that get member values. Classes derived from the <see cref="T:System.Dynamic.DynamicObject"/> class can override this method to specify dynamic behavior for operations such as getting a value for a property.
        /// </summary>
        /// <returns>
        /// true if the operation is successful; otherwise, false. If this method returns false, the run-time binder of the language determines the behavior. (In most cases, a run-time exception is thrown.)
        /// </returns>
        /// <param name="binder">Provides information about the object that called the dynamic operation. The binder.Name property provides the name of the member on which the dynamic operation is performed.For example, for the Console.WriteLine(sampleObject.SampleProperty) statement, where sampleObject is an instance of the class derived from the <see cref="T:System.Dynamic.DynamicObject"/> class, binder.Name returns "SampleProperty".</param><param name="result">The result of the get operation. For example, if the method is called for a property, you can assign the property value to <paramref name="result"/>.</param>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            try
            {
                // Any failure, including an unknown property name, becomes a false return so the
                // runtime binder raises its own error instead of the original exception.
                result = Object.RetryTryGetPropertyValue(binder.Name);
                return true;
            }
            catch (Exception)
            {
                // The out parameter has to be assigned on every path, even when returning false.
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Provides the implementation for operations that invoke a member. Classes derived from the <see cref="T:System.Dynamic.DynamicObject"/> class can override this method to specify dynamic behavior for operations such as calling a method.
        /// </summary>
        /// <returns>
        /// true if the operation is successful; otherwise, false. If this method returns false, the run-time binder of the language determines the behavior. (In most cases, a language-specific run-time exception is thrown.)
        /// </returns>
        /// <param name="binder">Provides information about the dynamic operation. The binder.Name property provides the name of the member on which the dynamic operation is performed. The binder.IgnoreCase property specifies whether the member name is case-sensitive.</param><param name="args">The arguments that are passed to the object member during the invoke operation. For example, for the sampleObject.SampleMethod(100) operation, where sampleObject is derived from the <see cref="T:System.Dynamic.DynamicObject"/> class, args[0] is equal to 100.</param><param name="result">The result of the member invocation.</param>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            try
            {
                // Names the class does not declare are rejected before any call is made, returning
                // false rather than invoking remotely.
                if (!Class.ContainsMember(binder.Name))
                {
                    result = null;
                    return false;
                }
                // Arguments are passed through positionally as given; any error during the call is
                // swallowed and reported only as false.
                result = Object.RetryInvokeMethod(binder.Name, args);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Provides the implementation for operations that set member values. Classes derived from the <see cref="T:System.Dynamic.DynamicObject"/> class can override this method to specify dynamic behavior for operations such as setting a value for a property.
        /// </summary>
        /// <returns>
        /// true if the operation is successful; otherwise, false. If this method returns false, the run-time binder of the language determines the behavior. (In most cases, a language-specific run-time exception is thrown.)
        /// </returns>
        /// <param name="binder">Provides information about the object that called the dynamic operation. The binder.Name property provides the name of the member to which the value is being assigned. For example, for the statement sampleObject.SampleProperty = "Test", where sampleObject is an instance of the class derived from the <see cref="T:System.Dynamic.DynamicObject"/> class, binder.Name returns "SampleProperty". The binder.IgnoreCase property specifies whether the member name is case-sensitive.</param><param name="value">The value to set to the member. For example, for sampleObject.SampleProperty = "Test", where sampleObject is an instance of the class derived from the <see cref="T:System.Dynamic.DynamicObject"/> class, the <paramref name="value"/> is "Test".</param>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            try
            {
                // A failed write, for example to an unknown or read-only property, becomes false
                // and the underlying exception is lost.
                Object.RetrySetPropertyValue(binder.Name, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Uses the instance path; for an object without a path this can return an empty
            // string.
            return Object.Path.ToString();
        }

        /// <summary>
        /// Disposes
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        [SuppressMessage("Microsoft.Usage", "CA2213:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            // The class wrapper is disposed only if this object created it; a class passed into
            // the constructor remains the caller's to dispose.
            if (_wmiClassShouldBeDisposed)
            {
                Class.Dispose();
            }
            // The instance is always disposed, including instances returned by the Query methods.
            Object.Dispose();
        }
    }
}
