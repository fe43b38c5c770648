/*
 * Nested data holders for a banner: a version string, click links per language under the de and en
 * properties, and an optional poll with yes and no actions and per-language question images.
 */
namespace MAMP.Model
{
    
    public class BannerData
    {
        public string currentVersion { get; set; }

        public BannerClickLinkLanguage de { get; set; }

        public BannerClickLinkLanguage en { get; set; }

        /// <summary>
        /// hasPoll is an independent flag; nothing here ties it to pollID or poll, so either may be
        /// unset whatever its value.
        /// </summary>
        public bool hasPoll { get; set; }

        public int pollID { get; set; }

        public BannerPollData poll { get; set; }
    }

    public class BannerPollData
    {
        public string actionYes { get; set; }
        public string actionNo { get; set; }

        public BannerImageUrls de { get; set; }

        public BannerImageUrls en { get; set; }
    }

    public class BannerImageUrls
    {
        public string questionImageUrl { get; set; }
    }

    public class BannerClickLink
    {
        public string actionLower { get; set; }

        public string actionTop { get; set; }

        public string imageUrl { get; set; }
    }

    public class BannerClickLinkLanguage
    {
        public BannerClickLink current { get; set; }

        /// <summary>
        /// Each language carries two link sets of the same shape, current and obsolete.
        /// </summary>
        public BannerClickLink obsolete { get; set; }
    }
}
