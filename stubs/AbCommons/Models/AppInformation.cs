// Stand-in for the maker's AbCommons library: the description of a program that the logging,
// registration and bug-report code is given.
namespace AbCommons.Models
{
    public class AppInformation
    {
        public string AppName { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Affiliate { get; set; }
        public string CompanyName { get; set; }
        public string Year { get; set; }
        public string AppId { get; set; }
        public AppFeatures Features { get; set; } = new AppFeatures();
    }

    /// <summary>
    /// The feature flags a program is built with.
    /// </summary>
    public class AppFeatures
    {
        public bool LiteRegistration { get; set; }
        public bool Advertisements { get; set; }
        public bool TipScreen { get; set; }
        public bool Expires { get; set; }
    }
}
