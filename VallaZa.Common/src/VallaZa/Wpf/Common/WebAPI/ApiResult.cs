/*
 * Plain data shapes for web API exchanges. They cover a success flag with an optional typed
 * result, an activation outcome with status, message and optional expiry, name and value pairs for
 * the environment, and an error report. ErrorReportData sets Time to the current UTC time on each
 * construction, because both other constructors chain to the parameterless one.
 */
namespace VallaZa.Wpf.Common.WebAPI
{
    public class ApiResponse
    {
        public bool IsSucess { get; set; }
    }
    
    public class ApiResponse<T>
    {
        public bool IsSucess { get; set; }
        public T Result { get; set; }
    }

    public class ActivationResults
    {
        public ActivationStatus Status { get; set; }
        public string Message { get; set; }
        public System.DateTime? Expiry { get; set; }
    }

    public class EnvironmentData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ErrorReportData
    {
        public string Title { get; set; }
        public string ErrorType { get; set; }
        public string Message { get; set; }
        public System.DateTime? Time { get; set; }
        public string Error { get; set; }
        public string Source { get; set; }
        public string Details { get; set; }
        public string OS { get; set; }
        public string Version { get; set; }
        public string DotNetVersion { get; set; }

        public ErrorReportData()
        {
            this.Time = System.DateTime.UtcNow;
        }

        public ErrorReportData(string title, System.Exception ex) : this()
        {
            this.Title = title;
            this.Message = ex.Message;
            this.ErrorType = ex.GetType().ToString();
            // Error holds the exception's own stack trace, while Source holds the stack at the
            // point where this report is built.
            this.Error = new System.Diagnostics.StackTrace(ex).ToString();
            this.Source = new System.Diagnostics.StackTrace().ToString();
            this.Details = ex.ToString();
            this.OS = System.Environment.OSVersion.ToString();
            // Version is the runtime version from Environment, and DotNetVersion is left unset by
            // this constructor.
            this.Version = System.Environment.Version.ToString();
        }

        public ErrorReportData(string title, string msg) : this()
        {
            this.Title = title;
            this.Message = msg;
        }
    }
}
