using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Rave.Instance;
using Rave.Utils.Infrastructure;
using Rave.Utils.Popups;

namespace Rave.Utils
{
    /// <summary>
    /// Handles UI error messages and information messages.
    /// </summary>
    public static class ErrorManager
    {
        #region Properties
        /// <summary>
        /// Gets the number of errors represented with UI alerts.
        /// </summary>
        public static int NumErrors { get; private set; }
        #endregion
        #region Fields

        /// <summary>
        /// This stays null until Init opens the file. WriteToLog returns without writing while it
        /// is null.
        /// </summary>
        private static StreamWriter outputLog;
        private static DateTime _ignoreAll = DateTime.Now;

        #endregion
        #region Methods
        /// <summary>
        /// Initializes the log.
        /// </summary>
        /// <param name="logDirectory"></param>
        public static void Init(string logDirectory)
        {
            // To shut up a unit test warning, since we don't need logging in the unit testing.
            if (string.IsNullOrEmpty(logDirectory))
                return;

            // Make the directory if it doesn't exit.
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            // Log's will be called: Date_Time.csv.
            string Date = DateTime.Now.ToString("yyyy_M_dd__H_m_s");
            string LogName = Date + ".csv";
            string ErrorLog = System.IO.Path.Combine(logDirectory, LogName);

            try
            {
                // FileMode.Create replaces an existing file, so two Inits that build the same
                // timestamped name reuse one file and drop its earlier contents.
                FileStream fs = new FileStream(ErrorLog, FileMode.Create, FileAccess.Write);
                outputLog = new StreamWriter(fs);
            }
            catch (Exception exception)
            {
                // This handle error already tries to write to the log.
                HandleError("Failed to initalize error log: " + exception.Message);
            }
        }

        /// <summary>
        /// Pops up the UI error alert and writes it to the log.
        /// </summary>
        /// <param name="message">The error message to display.</param>
        /// <param name="writeToLog">If true, writes the error to the log.</param>
        public static void HandleError(String message, bool writeToLog = false)
        {
            ShowError(message, string.Empty, writeToLog);
        }

        /// <summary>
        /// Pops up the UI error alert and writes it to the log.
        /// </summary>
        /// <param name="message">The error message to display.</param>
        /// <param name="writeToLog">If true, writes the error to the log.</param>
        public static void HandleError(string context, String message, bool writeToLog = false)
        {
            // The context and message go on separate lines in the dialog, for example "Context:
            // Load" then "Message: Not found".
            ShowError(string.Format("Context: {0}{1}Message: {2}", context, Environment.NewLine, message), string.Empty, writeToLog);
        }

        /// <summary>
        /// Pops up the UI error alert from the exception and writes it to the log.
        /// </summary>
        /// <param name="exception">The exception to handle.</param>
        /// <param name="writeToLog">If true, writes the exception to the error log.</param>
        public static void HandleError(Exception exception, bool writeToLog = false)
        {
            // With writeToLog false, the exception appears only in the dialog and the count.
            ShowError(exception.Message, exception.StackTrace, writeToLog);
        }

        /// <summary>
        /// Handles the exception by writing its data to the log and popping up and error message.
        /// </summary>
        /// <param name="context">The context of the error.</param>
        /// <param name="exception">The exception that created the error.</param>
        public static void HandleException(string context, Exception exception)
        {
            // Exception.ToString() already includes the inner exceptions, so this row carries the
            // whole chain.
            WriteToLog("Exception", context, exception.ToString());
           
            StringBuilder uiErrorMessage = new StringBuilder();
            uiErrorMessage.Append(string.Format("Context: {0}", context));
            uiErrorMessage.Append(Environment.NewLine);
            uiErrorMessage.Append(Environment.NewLine);
            uiErrorMessage.Append(string.Format("Message: {0}", exception.Message));

            // The outer trace comes first, then each inner trace after a dashed separator. An
            // inner exception with an empty trace adds nothing here, but the walk still goes on to
            // its own inner exception.
            StringBuilder sb = new StringBuilder(exception.StackTrace);
            
            Exception e = exception.InnerException;
            while (e != null)
            {
                // An inner exception with an empty message is left out of the dialog text but is
                // still walked.
                if (!string.IsNullOrEmpty(e.Message))
                {
                    uiErrorMessage.Append(Environment.NewLine);
                    uiErrorMessage.Append("------------------------------------------------------");
                    uiErrorMessage.Append(Environment.NewLine);
                    uiErrorMessage.Append(string.Format("Message: {0}", e.Message));
                }

                if (!string.IsNullOrEmpty(e.StackTrace))
                {
                    sb.Append(Environment.NewLine);
                    sb.Append("------------------------------------------------------");
                    sb.Append(Environment.NewLine);
                    sb.Append(e.StackTrace);
                }
                
                e = e.InnerException;
            }
            // This always logs, so one exception produces two rows: the "Exception" row written
            // above and an "Error" row holding the combined messages and traces.
            ShowError(uiErrorMessage.ToString(), sb.ToString(), true);
        }

        /// <summary>
        /// Handles some basic UI info.
        /// </summary>
        /// <param name="message"></param>
        public static void HandleInfo(String message, bool writeToLog = false)
        {
            MessageBox.Show(RaveInstance.ActiveWindow, message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Asks a Yes/No question.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="writeToLog"></param>
        /// <returns></returns>
        public static DialogResult HandleQuestion(String message, MessageBoxButtons buttons, DialogResult defaultResult, bool writeToLog = false)
        {
            return MessageBox.Show(RaveInstance.ActiveWindow, message, "Information", buttons, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Writes the given error message to an error file.
        /// </summary>
        /// <param name="severity">The severity of the error.</param>
        /// <param name="message">The error message to write.</param>
        public static void WriteToLog(string severity, string message, string details = "")
        {
            // to shut up a unit test warning, since we don't need logging in the unit testing.
            if (null == outputLog)
                return;

            try
            {
                // Time,Severity,Message
                string time = DateTime.Now.ToString("H:m:s");
                string escapedMessage = "\"" + (message ?? string.Empty).Replace("\"", "\"\"") + "\"";
                string escapedDetails = "\"" + (details ?? string.Empty).Replace("\"", "\"\"") + "\"";
                // The message and details are quoted, with inner quotes doubled, so commas or
                // newlines in them stay within their own fields.
                string full = string.Format("{0},{1},{2},{3}", time, severity, escapedMessage, escapedDetails);

                outputLog.WriteLine(full);
                // Flushing after every line keeps each row on disk even if the process ends
                // without closing the writer.
                outputLog.Flush();
            }
            catch (Exception)
            {
                // Uh oh this error wouldn't handle itself, because it will just try and log itself..
                // In this case, I don't think we should even pop up the UI error, it would make us appear broken
                // when we can just continue working.
            }
        }

        /// <summary>
        /// Writes the error to the log if specified and shows an error form.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="stackTrace"></param>
        /// <param name="writeToLog"></param>
        private static void ShowError(string message, string stackTrace, bool writeToLog)
        {
            // The count includes every error, whether or not its popup is shown or it is logged.
            NumErrors++;

            if (writeToLog)
            {
                WriteToLog("Error", message, stackTrace);
            }

            // Popups show only when more than one second has passed since _ignoreAll. Because it
            // starts at type-initialisation time, errors raised within the first second are also
            // not shown. They are still counted and, when requested, logged.
            if (_ignoreAll < DateTime.Now - TimeSpan.FromSeconds(1))
            {
                using (frmError form = new frmError(message, stackTrace))
                {
                    DialogResult result = form.ShowDialog();
                    // Choosing Ignore stamps the current time, which hides further error popups
                    // for the next second.
                    if (result == System.Windows.Forms.DialogResult.Ignore)
                        _ignoreAll = DateTime.Now;
                }
            }
        }

        #endregion

    }
}
