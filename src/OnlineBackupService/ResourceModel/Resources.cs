/*
 * A serializable list of strings with no members of its own.
 */
namespace BackupAgent.ResourceModel
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Resources : List<string>
    {
    }
}
