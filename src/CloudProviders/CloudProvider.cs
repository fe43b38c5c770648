/*
 * Cloud services; CloudController.SetProvider builds a DropboxProvider for Dropbox only.
 */
namespace CloudProviders
{
    public enum CloudProvider
    {
        Dropbox
    }
}
