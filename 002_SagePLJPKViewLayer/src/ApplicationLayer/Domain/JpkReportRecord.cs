namespace Sage.PL.JPK.ApplicationLayer.Domain
{
    /// <summary>A JPK file on the list of files.</summary>
    public class JpkReportRecord
    {
        public string FileName { get; set; }
        public string Repository { get; set; }
        public string Module { get; set; }
        public string TaxPayerName { get; set; }
        public string TaxPayerNip { get; set; }
    }
}
