/*
 * States of a PollingSession; a due poll runs only while Running.
 */
namespace CloudProviders
{
    public enum PollingSessionStatus
    {
        Stopped,
        Running,
        Paused
    }
}
