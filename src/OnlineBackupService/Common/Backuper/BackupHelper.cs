/*
 * Compares a dotted version string with an integer array part by part, padding the shorter side
 * with zeros.
 */
namespace BackupAgent.Common.Backuper
{
    using System;

    public static class BackupHelper
    {
        public static int CompareVersions(string version, int[] other)
        {
            string[] parts = version.Split('.');
            for (int i = 0; i < Math.Max(parts.Length, other.Length); i++)
            {
                // E.g. "1.10" vs {1, 9} returns 1, and "2" vs {2, 0} returns 0.
                int part = i < parts.Length ? int.Parse(parts[i]) : 0;
                int otherPart = i < other.Length ? other[i] : 0;
                if (part != otherPart)
                {
                    return part.CompareTo(otherPart);
                }
            }

            return 0;
        }
    }
}
