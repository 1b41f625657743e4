/*
 * Reaches the Hyper-V PowerShell module's VM list through reflection. The static constructor loads
 * the assembly once by partial name, and GetVMs calls the non-public static ObjectManager.GetAllVM
 * through InvokeStatic.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.HyperV.PowerShell;

namespace LorreTro.Scanner
{
    internal class HyperV
    {
        private static readonly Assembly _asm;
        static HyperV()
        {
            // LoadWithPartialName returns null when the assembly is not found, and GetVMs then
            // throws.
            _asm = Assembly.LoadWithPartialName("Microsoft.HyperV.PowerShell, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
        }

        public static IEnumerable<VirtualMachine> GetVMs(string computerName)
        {
            var type = _asm.GetType("Microsoft.HyperV.PowerShell.ObjectManager");
            return type.InvokeStatic<IEnumerable<VirtualMachine>>("GetAllVM", computerName);
        }
    }

    static class TypeExtensions
    {
        /// <summary>
        /// Finds a static non-public method by name, invokes it with args and casts the result to
        /// T.
        /// </summary>
        public static T InvokeStatic<T>(this Type type, string method, params object[] args)
        {
            const BindingFlags static_non_public = BindingFlags.Static | BindingFlags.NonPublic;
            var methodInfo = type.GetMethod(method, static_non_public);
            // ReSharper disable once PossiblyMistakenUseOfParamsMethod
            return (T)methodInfo.Invoke(null, args);
        }
    }
}
