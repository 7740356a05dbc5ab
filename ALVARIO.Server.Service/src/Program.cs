/*
 * Starts the process as a Windows service hosting a single ALVARIOServerService instance under the
 * service control manager.
 */
namespace ALVARIO.Server.Service
{
    using System.ServiceProcess;

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var servicesToRun = new ServiceBase[]
            {
                new ALVARIOServerService(),
            };

            ServiceBase.Run(servicesToRun);
        }
    }
}
