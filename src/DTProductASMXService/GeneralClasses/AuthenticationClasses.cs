/*
 * Checks SOAP callers before a web method runs. A client sends AuthHeader with three credential
 * strings. After the request is deserialized, DTAuthenticate (attached through
 * DTAuthenticateAttribute) or DTAuthorize finds the first AuthHeader and passes its unique id,
 * user name and password to SpValidateExternalInterfaceDetails. When a row comes back, its
 * CompanyUno is written to Common.CompanyUno. When there is no AuthHeader or no row, the call ends
 * in an "Unauthorized" client fault.
 */
using System;
using System.Web;
using System.Web.Services.Protocols;
using System.Data;
using System.Xml.Serialization;
using ElraRen.GeneralClasses;
using DTProductASMXService.DataAccess;


namespace DTProductASMXService.GeneralClasses
{
    public class AuthHeader : SoapHeader
    {
        public string InterfaceUserName { set; get; }

        public string InterfacePassword { set; get; }

        public string InterfaceUniqueId { set; get; }
    }

    public class DTAuthorize : SoapExtension
    {
        public override void ProcessMessage(SoapMessage message)
        {
            // Acts only at AfterDeserialize, when message.Headers is filled; every other stage
            // passes through with no check.
            if (message.Stage == SoapMessageStage.AfterDeserialize)
            {
                foreach (SoapHeader check in message.Headers)
                {
                    // Only the first AuthHeader counts: a match either returns or breaks, so later
                    // headers are never tried.
                    if (check is AuthHeader)
                    {
                        AuthHeader header = (AuthHeader)check;
                        DataSet dsExternalInterfaceDetails = new DataAccess.DataAccess().GetDataInDataset("SpValidateExternalInterfaceDetails", header.InterfaceUniqueId, header.InterfaceUserName, header.InterfacePassword);
                        // The first row of the first table decides the result; a DBNull CompanyUno
                        // would make Convert.ToInt32 throw InvalidCastException instead of the
                        // Unauthorized fault.
                        if (dsExternalInterfaceDetails.Tables.Count > 0 && dsExternalInterfaceDetails.Tables[0].Rows.Count > 0)
                        {
                            Common.CompanyUno = Convert.ToInt32(dsExternalInterfaceDetails.Tables[0].Rows[0]["CompanyUno"]);
                            return;
                        }
                        break;
                    }
                }
                // Reached both when no AuthHeader is present and after a rejected one; database
                // errors from GetDataInDataset propagate as their own exceptions instead.
                throw new SoapException("Unauthorized", SoapException.ClientFaultCode);
            }
        }
        public override object GetInitializer(Type type)
        {
            // The returned type is ignored by the empty Initialize, so the extension keeps no
            // configured state.
            return this.GetType();
        }
        public override object GetInitializer(LogicalMethodInfo info, SoapExtensionAttribute attribute)
        {
            return null;
        }
        public override void Initialize(object initializer)
        {
        }
    }

    /// <summary>
    /// Puts DTAuthenticate in front of the web method it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DTAuthenticateAttribute : SoapExtensionAttribute
    {
        /// <summary>
        /// Tells ASP.NET to create DTAuthenticate, not DTAuthorize, for each method carrying this
        /// attribute.
        /// </summary>
        public override Type ExtensionType
        {
            get { return typeof(DTAuthenticate); }
        }

        public override int Priority { get; set; }
    }

    public class DTAuthenticate : SoapExtension
    {
        public override void ProcessMessage(SoapMessage message)
        {
            if (message.Stage == SoapMessageStage.AfterDeserialize)
            {
                foreach (SoapHeader check in message.Headers)
                {
                    if (check is AuthHeader)
                    {
                        AuthHeader header = (AuthHeader)check;

                        DataAccess.DataAccess dataAccess = new DataAccess.DataAccess();

                        DataSet dsExternalInterfaceDetails = dataAccess.GetDataInDataset("SpValidateExternalInterfaceDetails", header.InterfaceUniqueId, header.InterfaceUserName, header.InterfacePassword);
                        // Unlike DTAuthorize, this also guards against a null DataSet or a null
                        // first table before reading rows.
                        if (null != dsExternalInterfaceDetails && dsExternalInterfaceDetails.Tables.Count > 0 && null != dsExternalInterfaceDetails.Tables[0] && dsExternalInterfaceDetails.Tables[0].Rows.Count > 0)
                        {
                            Common.CompanyUno = Convert.ToInt32(dsExternalInterfaceDetails.Tables[0].Rows[0]["CompanyUno"]);
                            return;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                throw new SoapException("Unauthorized", SoapException.ClientFaultCode);
            }
        }
        public override object GetInitializer(Type type)
        {
            return this.GetType();
        }
        public override object GetInitializer(LogicalMethodInfo info, SoapExtensionAttribute attribute)
        {
            return null;
        }
        public override void Initialize(object initializer)
        {
        }
    }
}
