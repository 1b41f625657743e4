/*
 * Holds the resource type name string for a virtual diskette controller.
 */
namespace LorreTro.CommonHelpers
{
    public static class OtherResourceType
    {
        public const string DisketteController = "Microsoft Virtual Diskette Controller";
    }
}
