/*
 * Logs every exception it receives and, when asked, shows an error dialog whose text depends on
 * the exception type. A missing endpoint and a failed login get their own lines of text. Faults
 * carrying an ExceptionDetail are matched case-insensitively by detail type name to access-denied
 * or license text.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    public class ExceptionHandler
    {
        public static void HandleException(Exception ex, bool showMessage = false, IWin32Window messageOwner = null, string operationName = null)
        {
            // Despite its name, this flag only decides whether the "Error details" line is
            // appended; the dialog appears whenever showMessage is true.
            bool showMessageBox = true;
            // Logging comes before the showMessage check, so it happens even when no dialog is
            // shown.
            Logger.LogException(ex);

            if (showMessage)
            {
                // For example, operationName "Save" gives: Failed to perform operation "Save".
                // followed by a newline; a null or empty name leaves out the quoted part.
                string message = string.Format("Failed to perform operation{0}.{1}", string.IsNullOrEmpty(operationName) ? "" : " \"" + operationName + "\"", Environment.NewLine);

                if (ex is EndpointNotFoundException)
                {
                    message += "Management Service is unavailable.";
                }
                else if (ex is WCFClientHelper.LoginFailedException)
                {
                    message += ex.Message;
                }
                else
                {
                    var sex = ex as FaultException<ExceptionDetail>;
                    if (sex != null)
                    {
                        // For these faults the raw message is left out, so a fault whose type
                        // matches neither known type shows only the header line.
                        showMessageBox = false;
                        if (string.Compare(sex.Detail.Type, typeof(CommonDataTypes.OperationAccessDeniedException).FullName, true) == 0)
                        {
                            message += "Access denied. You have insufficient privileges.";
                        }
                        else if ( string.Compare(sex.Detail.Type, typeof(CommonDataTypes.LicenseNeedException ).FullName, true) == 0)
                        {
                            // This assigns instead of appending, so the header and the operation
                            // name are replaced.
                            message = "You have exceeded license limit. Please activate more licenses.";
                        }
                    }
                }

                if (showMessageBox)
                {
                    message += string.Format("{0}Error details: {1}", Environment.NewLine, ex.Message);
                }
            
                MessageBox.Show(messageOwner, message, CommonDataTypes.AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
