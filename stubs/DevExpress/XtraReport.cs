// Stand-in for DevExpress XtraReports (DevExpress.XtraReports.UI, .Parameters) and DevExpress.Web.Mvc's
// DocumentViewerExtension, which are not served here: a report is a title, its visible parameters and the rows of
// its DataSource, rendered as an HTML table. A report class that leaves DataSource unset fills it in
// OnDataSourceDemanded, called when the report is shown or exported.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public Parameter()
        {
            Visible = true;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
        public bool Visible { get; set; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public XtraReport()
        {
            Parameters = new ParameterCollection();
            DisplayName = GetType().Name;
        }

        public string DisplayName { get; set; }
        public ParameterCollection Parameters { get; private set; }
        /// <summary>A DataTable or a list of objects whose public properties are the columns.</summary>
        public object DataSource { get; set; }

        /// <summary>Asks the report for its rows (OnDataSourceDemanded) when it has none yet.</summary>
        public void CreateDocument()
        {
            if (DataSource == null) OnDataSourceDemanded(EventArgs.Empty);
        }

        protected virtual void OnDataSourceDemanded(EventArgs e)
        {
        }

        /// <summary>Sets the parameters named in values (the viewer's form or an export request); an empty value is
        /// null. Only the visible ones when visibleOnly: the others are the controller's.</summary>
        public void ApplyParameters(NameValueCollection values, bool visibleOnly)
        {
            foreach (var p in Parameters)
            {
                var value = values[p.Name];
                if (value == null || (visibleOnly && !p.Visible)) continue;
                var type = Nullable.GetUnderlyingType(p.Type ?? typeof(string)) ?? p.Type ?? typeof(string);
                p.Value = value == "" ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            DataSource = null;
        }

        public string ToHtml()
        {
            CreateDocument();
            var html = new StringBuilder();
            html.Append("<div class=\"report\"><h2>").Append(WebUtility.HtmlEncode(DisplayName)).Append("</h2>");
            foreach (var p in Parameters.Where(p => p.Visible))
                html.Append("<p>").Append(WebUtility.HtmlEncode(p.Description ?? p.Name)).Append(": ")
                    .Append(WebUtility.HtmlEncode(Text(p.Value))).Append("</p>");
            html.Append("<table border=\"1\">");
            var table = DataSource as DataTable;
            if (table != null)
            {
                Row(html, "th", table.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName));
                foreach (DataRow row in table.Rows) Row(html, "td", row.ItemArray);
            }
            else if (DataSource is IEnumerable)
            {
                var items = ((IEnumerable)DataSource).Cast<object>().ToList();
                if (items.Count > 0)
                {
                    var properties = items[0].GetType().GetProperties();
                    Row(html, "th", properties.Select(p => (object)p.Name));
                    foreach (var item in items) Row(html, "td", properties.Select(p => p.GetValue(item)));
                }
            }
            return html.Append("</table></div>").ToString();
        }

        /// <summary>A value as the report shows it: dates as yyyy-MM-dd, numbers with the invariant culture.</summary>
        public static string Text(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void Row(StringBuilder html, string cell, System.Collections.Generic.IEnumerable<object> values)
        {
            html.Append("<tr>");
            foreach (var value in values)
                html.Append('<').Append(cell).Append('>').Append(WebUtility.HtmlEncode(Text(value))).Append("</").Append(cell).Append('>');
            html.Append("</tr>");
        }
    }
}

namespace DevExpress.Web.Mvc
{
    public static class DocumentViewerExtension
    {
        /// <summary>The report as an HTML file download, with the parameters the request names.</summary>
        public static ActionResult ExportTo(XtraReport report, HttpRequestBase request)
        {
            report.ApplyParameters(request.QueryString, false);
            return new FileContentResult(Encoding.UTF8.GetBytes(report.ToHtml()), "text/html") { FileDownloadName = report.DisplayName + ".html" };
        }
    }
}
