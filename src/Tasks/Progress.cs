/*
 * Progress snapshot passed to ProgressChanged handlers; a null Percent means no percentage was
 * given.
 */
namespace NORVOVEX.CSP.Setup.Tasks {
    public class Progress {
        public string Info { get; set; }
        public int? Percent { get; set; }
        public bool CanCancel { get; set; }
        public bool? FallbackDownload { get; set; }
    }
}
