using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using RevitConfig = Autodesk.Revit.Config.Client;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Activity kinds reported by clients to the cache service.
    /// </summary>
    public enum Activity
    {
        Touch,
        OpenModel,
        CloseModel,
        BeginSync,
        EndSync,
        RequestStream,
        EstablishConnection
    };

    /// <summary>
    /// IPacStatus code is a converged code of all status codes used in revit-pac and web-pac
    /// </summary>
    public enum PacStatusCode
    {
        /// <summary>
        /// OK is the implicit value 0; the other codes are spaced by 100.
        /// </summary>
        OK, // Represents DorvanexConstants.OK

        FETCH_SUCCESS = 100, // Represents C4RConstants.FETCH_SUCCESS

        FETCH_FAILURE = 200, // Represents C4RConstants.FETCH_FAILURE

        INVALID_ARGUMENT = 300, // Represents C4RConstants.INVALID_ARGUMENT

        SERVICE_ERROR = 400 // Represents C4RConstants.SERVICE_ERROR
    }

    /// <summary>
    /// IPacStratergy interface that catches the dependency on ondemand and polling strategies.
    /// Allow the strategies to be loosely coupled from the rest of the interactions with the PAC.
    /// </summary>
    public interface IPacStrategy: IObserver<ActivityInfo>, IDisposable
    {
        /// <summary>
        /// Pause and Resume let a strategy be stopped and restarted without disposing it.
        /// </summary>
        void Execute();
        void Pause();
        void Resume();
    }

    /// <summary>
    /// IPacConfigClient. Defines public interface to Pac Config Client.
    /// </summary>
    public interface IPacConfigClient: IDisposable
    {
        /// <summary>
        /// Init must be given the client settings location before any endpoint lookup.
        /// </summary>
        void Init(Uri clientSettingsUri);
        void Refresh();

        EndpointElement GetGatewayServiceEndpoint(string geoRegion);

        /// <summary>
        /// Gets the model service endpoint based on the model's Geo Region
        /// </summary>
        /// <param name="geoRegion">model geo region</param>
        /// <returns>model service endpoint</returns>
        EndpointElement GetModelServiceEndpoint(string geoRegion);

        /// <summary>
        /// Gets the data storage provider name associated with a particular geo region
        /// </summary>
        /// <param name="geoRegion"> Geo region to find provider for</param>
        /// <returns> The data storage provider name</returns>
        string GetDataStorageProviderName(string geoRegion);

        /// <summary>
        /// Gets the Pubnub origin
        /// </summary>
        /// <returns> Pubnub origin to be used when initializing Pubnub </returns>
        string GetPubnubOrigin();

        RevitConfig.RevitConfiguration GetConfiguration();
    }

    /// <summary>
    /// IPacAuth interface which define the api to for server side OAth authentication
    /// This interface has one method to update the OAuth header for given action
    /// </summary>
    public interface IPacAuth : IDisposable
    {
        /// <summary>
        /// requestType selects how the action is signed.
        /// </summary>
        void UpdateOAuthHeader(IClientAction action, int requestType);

        /// <summary>
        /// Checks whether there exists a valid login for the current session
        /// </summary>
        /// <returns>true if OAuthResult is available or can be retrieved</returns>
        bool IsValidLogin();

        /// <summary>
        /// The oxygen access token corresponding to the current user.
        /// </summary>
        string OxygenAccessToken { get; }
      
        /// <summary>
        /// The oxygen user identifier hash corresponding to the current user.
        /// </summary>
        string OxygenUserId { get; }

        /// <summary>
        /// Returns a signed URL built from the absolute URI and the extra request parameters.
        /// </summary>
        string GetSignedURL(string absoluteUri, int requestType, List<KeyValuePair<string, string>> requestParams);
    }

    [ServiceContract]
    public interface IPacService
    {
        /// <summary>
        /// One-way: the caller does not wait for a reply and gets no error back from the service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendActivity(string activity, string context);

        [OperationContract]
        Stream GetStream(string project, string model, string stream);
    }
    
}
