/*
 * Holds one constant version string, exposed only inside its assembly because the class is
 * internal.
 */
using System.Reflection;
using IO = System.IO;
using Diag = System.Diagnostics;
using Generic = System.Collections.Generic;
using System.Net.Sockets;



#pragma warning disable 1591, 1587, 1572
namespace LorreTro.Suite.Helpers.Networking
{
    internal class AssemblyVersion
    {  
        public const string ProductVersion = "3.0.27.21";
    }
}
