using System;
using System.Runtime.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using System.ServiceModel;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken
{
    /// <summary>
    /// This struct holds general session information.
    /// </summary>
    /// <remarks>
    /// A SessionToken is a DataContract-based identifier that a client sends to a WCF Service so the latter
    /// knows with whom it is talking to.  It is mainly information about the client and operation being performed.
    ///
    /// This struct is preferred over SessionId.
    ///
    /// A model session token holds information about the model being operated on and is used by all models
    /// that are tagged with [ServiceKnownType(typeof(ModelSessionToken))] (see ISessionAccess).
    /// </remarks>
    [DataContract(Name = "ServiceSessionToken", Namespace = "http://Autodesk.Revit.RevitServer.DataContract.SessionToken")]
    [KnownType(typeof(ServiceModelSessionToken))]
    public class ServiceSessionToken : IComparable<ServiceSessionToken>
    {
        /// <summary>
        /// Indicates the user.
        /// </summary>
        [DataMember(Name = "UserName")]
        // currently this will currently be Windows user name ONLY if SSO not in use
        // If SSO in user, this will be user general user name from SSO request headers. 
        public UserName UserName { get; set; }

        /// <summary>
        /// Indicates the SSO username.
        /// </summary>
        [DataMember(Name = "SSO_UserName")]
        public UserName SSO_UserName { get; set; }

        /// <summary>
        /// Indicates the SSO access Token set in the session. Should be set to empty string if SSO not in use.
        /// </summary>
        [DataMember(Name = "SSO_AccessToken")]
        public string SSO_AccessToken { get; set; }

        /// <summary>
        /// Indicates the client machine name.
        /// </summary>
        [DataMember(Name = "ClientMachineName")]
        public string ClientMachineName { get; set; }

        /// <summary>
        /// Indicates the operation's GUID, used to associate all uses of the same operation on the server.
        /// </summary>
        [DataMember(Name = "OperationGUID")]
        public string OperationGUID { get; set; }

        /// <summary>
        /// Indicates the tenant's GUID.
        /// </summary>
        [DataMember(Name = "TenantGUID")]
        public string TenantGUID = string.Empty;

        /// <summary>
        /// Indicates the account's (aka service plan) GUID.
        /// </summary>
        [DataMember(Name = "AccountGUID")]
        public string AccountGUID = string.Empty;

        /// <summary>
        /// Indicates the project's GUID.
        /// </summary>
        [DataMember(Name = "ProjectGUID")]
        public string ProjectGUID = string.Empty;

        /// <summary>
        /// Product information.
        /// </summary>
        [DataMember(Name = "ProductInformation")]
        public string ProductInformation = string.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ServiceSessionToken()
        {
        }

        /// <summary>
        /// Constructs a new session token.
        /// </summary>
        /// <param name="username">The user's name.</param>
        /// <param name="ssoUserName">The user's name (SSO) if available.</param>
        /// <param name="ssoAccessToken">The SSO access token if any.</param>
        /// <param name="machineName">The machine name.</param>
        /// <param name="operationGUID">Indicates the operation's GUID, used to associate all uses of the same operation on the server.</param>
        public ServiceSessionToken(string strUserName, string strSSO_UserName, string strSSO_AccessToken,
            string machineName, string operationGUID)
        {
            // The user name is wrapped as given, with no blank check, unlike the SSO values below.
            UserName = new Model.UserName(strUserName);
            // Blank or whitespace-only SSO values become empty strings, so a token without SSO
            // always holds empty values rather than null.
            SSO_UserName = new Model.UserName(string.IsNullOrWhiteSpace(strSSO_UserName) ? string.Empty : strSSO_UserName);
            SSO_AccessToken = string.IsNullOrWhiteSpace(strSSO_AccessToken) ? string.Empty : strSSO_AccessToken;
            // Machine and operation GUID are kept as given and may be null.
            ClientMachineName = machineName;
            OperationGUID = operationGUID;
        }

        /// <summary>
        /// Constructs a new session token with all members.
        ///
        /// The 'Server to' variants allow us to specify the pair, e.g. DORVANEX to Fuse Client.
        /// These are used by the Notification to make the REST call - they don't make it to the Fuse Client.
        /// <p>
        /// </summary>
        /// <param name="username">The user's name.</param>
        /// <param name="ssoUserName">The user's name (SSO) if available.</param>
        /// <param name="ssoAccessToken">The SSO access token if any.</param>
        /// <param name="machineName">The machine name.</param>
        /// <param name="operationGUID">Indicates the operation's GUID, used to associate all uses of the same operation on the server.</param>
        /// <param name="tenantGUID">Indicates the tenant's GUID from DORVANEX.</param>
        /// <param name="accountGUID">Indicates the account's (aka service plan) GUID from DORVANEX.</param>
        /// <param name="projectGUID">Indicates the project's GUID from DORVANEX.</param>
        public ServiceSessionToken(string strUserName, string strSSO_UserName, string strSSO_AccessToken,
            string machineName, string operationGUID, string tenantGUID, string accountGUID, string projectGUID)
            : this(strUserName, strSSO_UserName, strSSO_AccessToken, machineName, operationGUID)
        {
            // These replace the empty-string defaults of the fields; passing null here leaves the
            // field null.
            TenantGUID = tenantGUID;
            AccountGUID = accountGUID;
            ProjectGUID = projectGUID;
        }

        /// <summary>
        /// Compares this session token to another.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>-1, 0, or 1.</returns>
        public Int32 CompareTo(ServiceSessionToken other)
        {
            // A null token sorts before any real token.
            if (null == other)
            {
                return 1;
            }

            // Only the user name takes part in ordering, equality and hashing; two tokens for one
            // user in different operations or tenants count as the same.
            return UserName.CompareTo(other.UserName);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            ServiceSessionToken token = obj as ServiceSessionToken;
            // Matches CompareTo, which also looks only at the user name.
            return token != null && UserName.Equals(token.UserName);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hashes the same member that Equals compares, so equal tokens always hash alike.
            return UserName.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The plain user name and the access token are not written here; only the SSO user
            // name and the GUIDs appear.
            return string.Format("ServiceSessionToken(SSO_UserName: {0}, Operation GUID: {1}, Tenant GUID: {2}, Account GUID: {3}, Project GUID: {4})",
                SSO_UserName, OperationGUID, TenantGUID, AccountGUID, ProjectGUID);
        }
    }
}
