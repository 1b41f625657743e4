/*
 * Holds one resource type name as a const string, so callers embed its value when compiled.
 */
namespace LorreTro.VirtualFirewall.CommonHelper
{
    public static class OtherResourceType
    {
        public const string DisketteController = "Microsoft Virtual Diskette Controller";
    }
}
