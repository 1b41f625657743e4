/*
 * Names a log category by caption, group separator and subgroups; ToString returns the caption, so
 * a list displaying these objects shows it.
 */
namespace LorreTro.Manager.Interfaces
{
    public class LogCategory
    {
        public readonly string Caption;
        public readonly string GroupSeparator;
        public readonly string[] Subgroups;

        public LogCategory(string caption, string groupSeparator, string[] subgroups)
        {
            Caption = caption;
            GroupSeparator = groupSeparator;
            Subgroups = subgroups;
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}
