using System;
using System.Collections.Generic;
using Org.BouncyCastle.Tsp;

namespace TimeStampClient
{
    /// <summary>
    /// The weight of a report line, which gives its marker and colour.
    /// </summary>
    public enum Level
    {
        Info,
        Ok,
        Warn,
        Error
    }

    /// <summary>
    /// One line of a report: a name and its value under a section heading.
    /// </summary>
    public class ReportItem
    {
        public string Section { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public Level Level { get; private set; }

        public ReportItem(string section, string name, string value, Level level)
        {
            Section = section;
            Name = name;
            Value = value;
            Level = level;
        }
    }

    /// <summary>
    /// The outcome of analysing a time stamp response or token: the report lines and the values
    /// that the form and the verifier read back.
    /// </summary>
    public class AnalysisResult
    {
        public List<ReportItem> Items = new List<ReportItem>();

        /// <summary>
        /// The PKIStatus; a bare token counts as granted (0).
        /// </summary>
        public int Status = -1;
        public string StatusString;
        public bool HasToken;
        public TimeStampToken Token;
        public string Policy;
        public string ImprintOid;
        public byte[] Imprint;
        public string SerialNumber;
        public DateTime GenTimeUtc;
        public string TsaName;
        public string SignatureError;
        public bool SignatureValid;
        public double DownloadMs;

        public void Add(string section, string name, string value, Level level)
        {
            Items.Add(new ReportItem(section, name, value, level));
        }
    }
}
