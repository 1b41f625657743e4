/*
 * Sends a trial registration form from the installer to the product's trial server and reports the
 * result through the IsRegistrationOk property. The user's fields are read from session properties
 * and posted as a URL-encoded form. The response text is checked for a success marker. Network or
 * response failures set the flag to "0" and show a message box, and the action itself always
 * returns Success.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;
using LorreTro.Manager.Tools;

namespace Installators
{
    public class Registration
    {
        [CustomAction]
        public static ActionResult CheckRegistration(Session session)// Проверка заполнения полей для регистрации
        {
            session.Log("Begin Registration");

            // IsRegistrationOk starts as "1", and each failure path below sets it to "0".
            session["IsRegistrationOk"] = "1";

            try
            {
                string strRequest = string.Empty;

                // Country, StateName and HostsNumber are not part of this check. They are sent
                // even when empty, and an empty StateName becomes an empty field.
                if (!string.IsNullOrEmpty(session["FirstName"])
                    && !string.IsNullOrEmpty(session["LastName"])
                    && !string.IsNullOrEmpty(session["Email"])
                    && !string.IsNullOrEmpty(session["Phone"])
                    && !string.IsNullOrEmpty(session["CompanyName"])
                    && !string.IsNullOrEmpty(session["CompanyName"])
                    )
                {
                    // Values are inserted as they are, without URL encoding, so characters such as
                    // "&" or "=" in a field change how the form is split.
                    strRequest += string.Format("txtProductId={0}&", (14));
                    strRequest += string.Format("txtFirstName={0}&", session["FirstName"]);
                    strRequest += string.Format("txtLastName={0}&", session["LastName"]);
                    strRequest += string.Format("txtEmail={0}&", session["Email"]);
                    strRequest += string.Format("txtPhone={0}&", session["Phone"]);
                    strRequest += string.Format("txtCompany={0}&", session["CompanyName"]);
                    strRequest += string.Format("txtCountry={0}&", session["Country"]);
                    strRequest += string.Format("txtStateProvince={0}&", string.IsNullOrEmpty(session["StateName"]) ? string.Empty : session["StateName"]);
                    strRequest += string.Format("txtHostsNumber={0}", session["HostsNumber"]);
                }
                else
                    session["IsRegistrationOk"] = "0";

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ProductInfo.GetTrialDownloadUrl());

                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.Credentials = CredentialCache.DefaultCredentials;

                // The body is encoded with code page 1251. ContentLength is set to the byte count,
                // which the request needs before the stream is written.
                byte[] data = Encoding.GetEncoding(1251).GetBytes(strRequest);
                req.ContentLength = data.Length;

                using (Stream stream = req.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                WebResponse response = req.GetResponse();
                Stream resStream = response.GetResponseStream();
                string strTmpResp = string.Empty;

                if (resStream != null)
                {
                    using (StreamReader sr = new StreamReader(resStream))
                    {
                        // Lines are joined without separators, so a two-line reply "OK" and
                        // "Success" becomes "OKSuccess", and the check below still matches it.
                        while (true)
                        {
                            string tmpstr = sr.ReadLine();

                            if (tmpstr != null)
                            {
                                strTmpResp += tmpstr;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }

                // Any reply that contains "Success" anywhere counts as a successful registration.
                if (!strTmpResp.Contains("Success"))
                {
                    session["IsRegistrationOk"] = "0";
                    // The server's text is shown only when the reply starts with "Error", as in
                    // "Error: bad email". Any other reply, such as an HTML page, gets the generic
                    // wrong-response message.
                    MessageBox.Show(strTmpResp.IndexOf("Error", StringComparison.Ordinal) == 0
                                        ? string.Format("Registration failed. Response from server: {0}",
                                                        strTmpResp)
                                        : string.Format("Registration failed. Wrong server response."));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or the response, including HTTP error statuses
                // thrown by GetResponse, end up here and set the flag to "0".
                session["IsRegistrationOk"] = "0";
                MessageBox.Show(string.Format("Failed to send registration data to server. Error details: {0}",
                                              ex.Message));
            }

            return ActionResult.Success;
        }
    }
}
