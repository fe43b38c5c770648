using Dropbox.Api.Files;

namespace MAMP.Model
{
    /// <summary>
    /// Pairs a Dropbox metadata result with a Canceled flag; both settable.
    /// </summary>
    public class CloudFileExists
    {
        public Metadata Data { get; set; }
        
        public bool Canceled { get; set; }
    }
}
