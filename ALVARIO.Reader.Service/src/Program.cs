using System.ServiceProcess;

namespace ALVARIO.Reader.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // ServiceBase.Run blocks until the service control manager stops the service.
            ServiceBase.Run(new ServiceBase[] 
            { 
                new ALVARIOReaderService() 
            });
        }
    }
}
