/*
 * Declares a generic delegate that takes no arguments and returns a T.
 */
namespace BackupAgent.Utils
{
    public delegate T Function<T>();
}
