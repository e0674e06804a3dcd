/*
 * Pairs a file path with its content type and risk level, all as strings.
 */
namespace LogReader

{
    public class DDCInfo

    {
        public string FilePath { get; set; }

        public string ContentType { get; set; }

        public string RiskLevel { get; set; }
    }
}
