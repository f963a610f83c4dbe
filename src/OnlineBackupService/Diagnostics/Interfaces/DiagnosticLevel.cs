/*
 * Severity labels written as the first word of each diagnostic line.
 */
namespace BackupAgent.Diagnostics.Interfaces
{
    public enum DiagnosticLevel
    {
        Critical,
        Warning
    }
}
