/*
 * Appends result lines to a daily CSV log named CTRL_log_yyyyMMdd.csv. The log sits in a folder
 * that defaults to the working directory.
 */
using System;
using System.Text;
using System.IO;

namespace BelneVan {
    static class Report {
        static string m_report_path = @".\";

        public static void init(string path) {
            // The path is joined straight onto the file name, so it needs a trailing separator.
            m_report_path = path;
        }

        static void putToReport(string record) {
            StringBuilder reportFile = new StringBuilder("CTRL_log_");
            reportFile.Append(DateTime.Now.ToString("yyyyMMdd"));
            reportFile.Append(".csv");

            StreamWriter sw = new StreamWriter(m_report_path + reportFile.ToString(), true);
            sw.WriteLine(record);
            sw.Close();
        }

        public static void addRecord(string sdata, string result) {
            // Writes one line per call as serial;result.
            putToReport(sdata + ";" + result);
        }
    }
}
