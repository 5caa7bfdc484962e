/*
 * Holds the process-wide Oxygen login state used by PAC and signs requests through one
 * ManagedAdWebServices instance. Instance lazily creates a single PacAuth. IsValidLogin refreshes
 * the cached access token and user id, which the two properties then return. UpdateOAuthHeader and
 * GetSignedURL both delegate signing to the same service object.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;
using Autodesk.C4R.AdWebServicesInterop;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;

namespace Autodesk.C4R.PAC.Core
{
    public class PacAuth : IPacAuth, IDisposable
    {
        private bool _disposed;

        private static readonly object syncRoot = new object();
        /// <summary>
        /// volatile makes a fully constructed instance visible to threads that read _instance
        /// outside the lock in Instance.
        /// </summary>
        private static volatile PacAuth _instance;

        /// <summary>
        /// Returns the value captured by the last IsValidLogin call; it is empty until then or
        /// after a failed lookup.
        /// </summary>
        public string OxygenAccessToken
        {
            get
            {
                return _oxygenAccessToken;
            }
        }

        public string OxygenUserId
        {
            get
            {
                return _oxygenUserId;
            }
        }

        private readonly IExecutionContext _context = Context.CreateChildContext();
        private string _oxygenAccessToken = string.Empty;
        private string _oxygenUserId = string.Empty;
        private readonly ManagedAdWebServices _oxygen;

        internal PacAuth()
        {
            this._oxygen = new ManagedAdWebServices();
        }

        public static IPacAuth Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the instance
                // exists, and the inner one stops two threads that both saw null from creating two
                // instances.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new PacAuth();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Sets the signed OAuth header of the model service on the header inserter
        /// </summary>
        /// <param name="action"></param>
        /// <param name="requestType"></param>
        public void UpdateOAuthHeader(IClientAction action, int requestType)
        {
            // Signs the model service proxy URI for the given action with no extra request
            // parameters. The result goes into the static AuthHeaderInserter.OAuthHeader,
            // replacing whatever header any earlier caller set.
            var modelCloudServiceUri = ProxyProvider.Instance.GetProxyUri<IModelService>(action).AbsoluteUri;
            var oAuthHeaders = _oxygen.GetSignedURL(modelCloudServiceUri, requestType, null);
            //Updating the OAuthHeader of AuthHeaderInserter
            AuthHeaderInserter.OAuthHeader = oAuthHeaders;
        }

        public string GetSignedURL(string absoluteUri, int requestType, List<KeyValuePair<string, string>> requestParams)
        {
            return this._oxygen.GetSignedURL(absoluteUri, requestType, requestParams);
        }

        /// <summary>
        /// Determine if valid login
        /// </summary>
        /// <returns></returns>
        public bool IsValidLogin()
        {
            try
            {
                // If the lookup throws, both values are cleared. The result is true only when both
                // the token and the user id are non-blank.
                this._oxygen.GetLoginInfo(out this._oxygenAccessToken, out this._oxygenUserId);
            }
            catch (Exception e)
            {
                _context.GetLogger().Error(e);
                _oxygenAccessToken = String.Empty;
                _oxygenUserId = String.Empty;
            }

            return (!String.IsNullOrWhiteSpace(_oxygenAccessToken) && !String.IsNullOrWhiteSpace(_oxygenUserId));
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls release the service only once.
            if (!_disposed)
            {
                _disposed = true;

                if (_oxygen != null)
                {
                    _oxygen.Dispose();
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
