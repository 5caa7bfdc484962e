using System;
using System.Runtime.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    /// <summary>
    /// This struct holds model-based session information.
    /// </summary>
    /// <remarks>
    /// A SessionToken is a DataContract-based identifier that a client sends to a WCF Service so the latter
    /// knows with whom it is talking to.  It is mainly information about the client and operation being performed.
    /// A model session token holdes information about the model being operated on.
    ///
    /// This is used by all models that are tagged with [ServiceKnownType(typeof(ModelSessionToken))] (see ISessionAccess).
    /// </remarks>
    [DataContract(Name = "ServiceModelSessionToken", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.SessionToken")]
    public class ServiceModelSessionToken : ServiceSessionToken
    {
        /// <summary>
        /// Indicates the model identity data.
        /// </summary>
        [DataMember(Name = "ModelIdentity")]
        public ModelIdentity ModelIdentity { get; set; }

        /// <summary>
        /// Indicates the local copy's GUID.
        ///
        /// This value is meaningful when TransactionMode is TransactionMode.CheckoutFromCentral.
        /// </summary>
        [DataMember(Name = "LocalCopyGUID")]
        public string LocalCopyGUID { get; set; }

        /// <summary>
        /// Indicates the model version urn.
        ///
        /// </summary>
        [DataMember(Name = "ModelVersionUrn")]
        public string ModelVersionUrn { get; set; }

        /// <summary>
        /// Default constructor.  ModelIdentity will not be a valid model identity.
        /// </summary>
        public ServiceModelSessionToken()
        {
        }

        /// <summary>
        /// Constructs a new session token.
        /// </summary>
        /// <param name="modelIdentity">The model identity.</param>
        /// <param name="username">The user's name.</param>
        /// <param name="ssoUserName">The user's name (SSO) if available.</param>
        /// <param name="ssoAccessToken">The SSO access token if any.</param>
        /// <param name="machineName">The machine name.</param>
        /// <param name="operationGUID">Indicates the operation's GUID, used to associate all uses of the same operation on the server.</param>
        public ServiceModelSessionToken(ModelIdentity modelIdentity, string strUserName, string strSSO_UserName,
            string strSSO_AccessToken, string machineName, string operationGUID)
            : this(modelIdentity, strUserName, strSSO_UserName, strSSO_AccessToken, machineName,
                operationGUID, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructs a new session token with all members.
        ///
        /// The 'Server to' variants allow us to specify the pair, e.g. DORVANEX to Fuse Client.
        /// These are used by the Notification to make the REST call - they don't make it to the Fuse Client.
        /// <p>
        /// </summary>
        /// <param name="modelIdentity">The model identity.</param>
        /// <param name="strUserName">The user's name.</param>
        /// <param name="strSSO_UserName">The user's name (SSO) if available.</param>
        /// <param name="strSSO_AccessToken">The SSO access token if any.</param>
        /// <param name="machineName">The machine name.</param>
        /// <param name="operationGUID">Indicates the operation's GUID, used to associate all uses of the same operation on the server.</param>
        /// <param name="tenantGUID">Indicates the tenant's GUID from DORVANEX.</param>
        /// <param name="accountGUID">Indicates the account's (aka service plan) GUID from DORVANEX.</param>
        /// <param name="projectGUID">Indicates the project's GUID from DORVANEX.</param>
        public ServiceModelSessionToken(ModelIdentity modelIdentity, string strUserName, string strSSO_UserName, string strSSO_AccessToken,
            string machineName, string operationGUID, string tenantGUID, string accountGUID, string projectGUID)
            : base(strUserName, strSSO_UserName, strSSO_AccessToken, machineName, operationGUID, tenantGUID, accountGUID, projectGUID)
        {
            // The shorter constructor passes empty tenant, account and project GUIDs, so every
            // member compared or hashed below starts as a non-null string.
            ModelIdentity = modelIdentity;
            // LocalCopyGUID and ModelVersionUrn start empty rather than null.
            LocalCopyGUID = string.Empty;
            ModelVersionUrn = string.Empty;
        }

        /// <summary>
        /// Provide the model location data.
        /// </summary>
        public ModelLocation ModelLocation { get; set; }

        /// <summary>
        /// Compares this session token to another.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>-1, 0, or 1.</returns>
        public Int32 CompareTo(ServiceModelSessionToken other)
        {
            // A null token sorts before any real token.
            if (null == other)
            {
                return 1;
            }
            Int32 res;

            // Order of keys: model identity, then local copy GUID, then model version urn, then
            // the base token; the first non-zero result decides.
            res = ModelIdentity.CompareTo(other.ModelIdentity);
            if (0 == res)
            {
                // A token made by the default constructor or by deserialization may leave this
                // null, which sorts first.
                res = string.Compare(LocalCopyGUID, other.LocalCopyGUID);
                if (0 == res)
                {
                    res = string.Compare(ModelVersionUrn, other.ModelVersionUrn);
                    if (0 == res)
                    {
                        // The base comparison looks only at the user name, so tokens differing in
                        // machine, operation or tenant still compare equal.
                        res = base.CompareTo(other);
                    }
                }
            }
            return res;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            ServiceModelSessionToken token = obj as ServiceModelSessionToken;
            // Equality uses the same members as CompareTo, so the two agree on which tokens are
            // the same.
            return token != null &&
                    ModelIdentity.Equals(token.ModelIdentity) &&
                    string.Equals(LocalCopyGUID, token.LocalCopyGUID) &&
                    string.Equals(ModelVersionUrn, token.ModelVersionUrn) &&
                    base.Equals(token);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // We don't want to use the same combination formula we use frequently to avoid hash contention
            // in the session manager dictionary.
            return ModelIdentity.GetHashCode() * 999 + (LocalCopyGUID?.GetHashCode() ?? 0) * 99 + (ModelVersionUrn?.GetHashCode() ?? 0) * 9 + base.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The user name and the SSO access token are left out of this text, so logging a token
            // does not show them.
            return string.Format("ServiceModelSessionToken(Model Identity: {0}, Local Copy GUID: {1}, Model Version Urn: {2}, {3})",
                ModelIdentity.ToString(), LocalCopyGUID, ModelVersionUrn, base.ToString());
        }
    }
}
