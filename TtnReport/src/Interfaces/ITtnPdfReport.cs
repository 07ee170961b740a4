using System;
using TontinardDtos;

namespace TtnReport.Interfaces
{
    /// <summary>
    /// Each call writes a new PDF file and returns its full path.
    /// </summary>
    public interface ITtnPdfReport : IDisposable
    {
        /// <summary>
        /// generate report
        /// </summary>
        /// <returns>report file name</returns>
        string CreateCustomerReport();
        /// <summary>
        /// Writes the PDF for one savings round and returns its path.
        /// </summary>
        string CreateTontinePdfReport(int TontineId);
    }
}
