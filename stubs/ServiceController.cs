// Stand-in for Windows' Service Control Manager, compiled into CmApoDriverSetup off Windows only,
// where Mono's ServiceController throws NotImplementedException. It controls no service: each
// controller holds a state of its own that starts Running.
namespace System.ServiceProcess
{
    enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    class ServiceController
    {
        public ServiceController(string name)
        {
            Status = ServiceControllerStatus.Running;
        }

        public ServiceControllerStatus Status { get; private set; }

        public void Stop()
        {
            Status = ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            Status = ServiceControllerStatus.Running;
        }

        /// <summary>
        /// There is no service to read again, so the state held is kept.
        /// </summary>
        public void Refresh()
        {
        }
    }
}
