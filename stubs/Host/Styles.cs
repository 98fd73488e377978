// Stand-in for the host's common styles library: the help settings of the open view.
namespace Sage.PL.Common.Styles.Generic.Behaviors
{
    /// <summary>The help file and context that F1 opens for the current view.</summary>
    public static class HelpProvider
    {
        public static bool OnlineHelp { get; set; }
        public static string ModuleCode { get; set; }
        public static string ProductLine { get; set; }
        public static string ModuleVersion { get; set; }
        public static string Helpfile { get; set; }
    }
}
