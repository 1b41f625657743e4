/*
 * Turns a monitor status into a tile colour style and display text for the UI.
 */
using System;
using LorreTro.Metro;

namespace LorreTro.Scanner.Utilities
{
    class VMonitorStatusConverter
    {
        public static MetroColorStyle ToMetroColorStyle(LorreTroVMonitorStatus status)
        {
            switch (status)
            {
                case LorreTroVMonitorStatus.Running:
                    return MetroColorStyle.Green;

                case LorreTroVMonitorStatus.NotInstalled:
                case LorreTroVMonitorStatus.NotRunning:
                    return MetroColorStyle.Orange;

                // Any status other than the three named ones gets the Default style instead of
                // failing.
                default:
                    return MetroColorStyle.Default;
            }
        }

        public static string ToString(LorreTroVMonitorStatus status)
        {
            switch (status)
            {
                case LorreTroVMonitorStatus.NotInstalled:
                    return @"Not Installed";
                case LorreTroVMonitorStatus.NotRunning:
                    return "Not Running";
                case LorreTroVMonitorStatus.Running:
                    return "Running";
                // Unlike ToMetroColorStyle, this throws for any status other than NotInstalled,
                // NotRunning or Running.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
