/*
 * Routes unhandled exceptions in the current application domain to a replaceable handler delegate.
 */
namespace BackupAgent.Common.ExceptionHandling
{
    using System;

    public delegate void ExceptionHandlerDelegate(Exception exception, string message, params object[] args);

    public static class ExceptionHandler
    {
        public static ExceptionHandlerDelegate DefaultExceptionHandler;

        /// <summary>
        /// Runs on first access to the class, e.g. assigning DefaultExceptionHandler; a thrown
        /// non-Exception object arrives as null.
        /// </summary>
        static ExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                DefaultExceptionHandler(e.ExceptionObject as Exception, "Unhandled exception");
            };
        }
    }
}
