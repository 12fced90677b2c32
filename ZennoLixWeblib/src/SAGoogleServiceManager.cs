using System;
using System.Diagnostics;
using System.Threading.Tasks;
using SignApp.Logger;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// The signage web service with a Google drive behind it. Enable registers the network named
    /// in SAWebConstants, attaches the drive account (sending the user to the authorisation page
    /// when the server asks for it), waits until the drive is authorised and then reports the
    /// service enabled and logged in. It runs in the background; SAServiceStatusChanged tells when
    /// it is done.
    /// </summary>
    public sealed class SAGoogleServiceManager : SAWebServiceManager
    {
        static SAGoogleServiceManager c_Instance;
        static readonly object c_Lock = new object();

        public static SAGoogleServiceManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                    c_Instance = new SAGoogleServiceManager();
                return c_Instance;
            }
        }

        private SAGoogleServiceManager()
        {
        }

        public override bool Enable()
        {
            var register = RegisterNetworkAsync(SAWebConstants.NetworkName, SAWebConstants.DriveAccount, SAWebConstants.NetworkPassword);
            if (register == null)
                return false;

            register.ContinueWith(t =>
            {
                var r = t.IsFaulted ? null : t.Result;
                if (r == null || r.IsFault)
                {
                    var error = r != null ? r.Error : SAWebHelper.GetExceptionMessages(t.Exception);
                    SignStaticLogger.LogError("Enable: " + error);
                    SetServerErrorStatus(error);
                    return false;
                }

                if (r.NeedAuthByUser)
                {
                    try
                    {
                        Process.Start(r.AuthUri);
                    }
                    catch (Exception e)
                    {
                        SignStaticLogger.LogError("Open " + r.AuthUri + ": " + e.Message);
                    }
                }

                if (!IsAccountAuthorizedAsync().Result)
                    return false;

                Account = SAWebConstants.DriveAccount;
                SetServiceEnabled(true);
                OnLoginCompleted();
                return true;
            });
            return true;
        }

        public override bool Disable()
        {
            SetServiceDisable();
            Account = string.Empty;
            return true;
        }

        /// <summary>Checks once that the drive is still authorised, when the service is on.</summary>
        internal override void UpdateLoginStatus()
        {
            if (!ServiceStatus.IsEnabled || string.IsNullOrEmpty(NetworkID) || string.IsNullOrEmpty(DriveID))
                return;

            Task.Factory.StartNew(() =>
            {
                var r = SAWebCheckAccountAuthAdapter.CheckAuthorization(NetworkID, DriveID);
                if (r.IsFault || r.ResponseData == null || r.ResponseData.Data == null || !r.ResponseData.Data.HasAuthorized)
                {
                    SetServiceDisconnect(WebServiceErrorType.ServerError, r.Exception != null ? r.Exception.Message : "The drive is not authorized.");
                    return;
                }
                SetServiceConnected();
                OnLoginCompleted();
            });
        }
    }
}
