/*
 * Abstract report builder: subclasses take a header from a column map, rows of cells, and return
 * the report text.
 */
using System.Collections.Generic;
namespace PENLib
{
    public abstract class ReportBuilder
    {
        public abstract void BuildHeader(IDictionary<string, string> columns);
        public abstract void BuildRow(IEnumerable<string> cells);
        public abstract string GetReport();
    }
}
