/*
 * Week-of-month choices: first through fourth, or last.
 */
namespace LorreTro.CommonHelpers
{
    public enum WeekNumber
    {
        First,
        Second,
        Third,
        Fourth,
        Last,
    }
}
