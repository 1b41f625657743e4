/*
 * Calls the threat engine's non-public InitEngine method through reflection; the method is looked
 * up once, and each call passes the four arguments in that order.
 */
using System.Reflection;

namespace LorreTro.Scanner
{
    static class GfiEngineExtensions
    {
        static MethodInfo _initEngine = typeof(VIPRE.GfiThreatEngineNet)
            .GetMethod("InitEngine", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void InitEngine(this VIPRE.GfiThreatEngineNet antivir, string definitionsPath, string quarantinePath, string logsPath, bool checkCore)
        {
            _initEngine.Invoke(antivir, new object[] { definitionsPath, quarantinePath, logsPath, checkCore });
        }
    }
}
