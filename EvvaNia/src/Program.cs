namespace EvvaNia
{
    using System.ServiceProcess;

    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            // This call blocks until the services stop, and it works only when the Service Control
            // Manager starts the process.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
