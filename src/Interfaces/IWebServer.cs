using MAMP.Utility;

namespace MAMP.Interfaces
{
    /// <summary>
    /// A web server of the stack (Apache, or Nginx with PHP). Start and stop report their end by
    /// running the next step set with SetNextProgramEntity.
    /// </summary>
    public interface IWebServer
    {
        string GetName();

        int GetPort();

        bool IsRunning();

        void StartProcesses();

        void StopProcesses();

        void SetNextProgramEntity(ServiceHelper.HandleRequest request);
    }
}
