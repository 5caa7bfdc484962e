using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Autodesk.C4R.Model.Common.ClientServer.DataContract.Message;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace CloudService
{
    /// <summary>
    /// The model service operations that the cache service calls, answered from the data folder:
    /// BeginReadData (message-contract form), GetDataURIsList, GetDataURI and EndReadData, over
    /// SOAP 1.1 as the WCF client sends them. A call whose Authorization header is not the
    /// settings' token gets UnauthorizedResourceFault.
    /// </summary>
    public class ModelService
    {
        public const string Namespace = "http://Autodesk.Revit.RevitServer.Services.Protected.Model";
        private const string ActionPrefix = Namespace + "/IModelService/";

        private readonly CloudSettings settings;
        private readonly DataFolder data;
        private readonly ResourceSigner signer;

        // Open reads: access GUID -> resource key -> file.
        private readonly ConcurrentDictionary<Guid, Dictionary<string, string>> reads = new ConcurrentDictionary<Guid, Dictionary<string, string>>();

        public ModelService(CloudSettings settings, DataFolder data, ResourceSigner signer)
        {
            this.settings = settings;
            this.data = data;
            this.signer = signer;
        }

        /// <summary>
        /// The key under which GetDataURIsList returns a resource's URI.
        /// </summary>
        public static string ResourceKey(ModelDataResourceInfo info) => info.ToString();

        #region Server-side forms of the plain-parameter operations
        [MessageContract(WrapperName = "GetDataURIsList", WrapperNamespace = Namespace, IsWrapped = true)]
        public class GetDataURIsListRequest
        {
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public ServiceModelSessionToken serviceModelSessionToken;
            [MessageBodyMember(Namespace = Namespace, Order = 1)] public ModelDataAccessToken dataAccessToken;
            [MessageBodyMember(Namespace = Namespace, Order = 2)] public List<ModelDataResourceInfo> resoureInfo;
        }

        [MessageContract(WrapperName = "GetDataURIsListResponse", WrapperNamespace = Namespace, IsWrapped = true)]
        public class GetDataURIsListResponse
        {
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public Dictionary<string, Uri> GetDataURIsListResult;
        }

        [MessageContract(WrapperName = "GetDataURI", WrapperNamespace = Namespace, IsWrapped = true)]
        public class GetDataURIRequest
        {
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public ServiceModelSessionToken serviceModelSessionToken;
            [MessageBodyMember(Namespace = Namespace, Order = 1)] public ModelDataAccessToken dataAccessToken;
            [MessageBodyMember(Namespace = Namespace, Order = 2)] public ModelDataResourceInfo resoureInfo;
        }

        [MessageContract(WrapperName = "GetDataURIResponse", WrapperNamespace = Namespace, IsWrapped = true)]
        public class GetDataURIResponse
        {
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public Uri GetDataURIResult;
        }

        [MessageContract(WrapperName = "EndReadData", WrapperNamespace = Namespace, IsWrapped = true)]
        public class EndReadDataRequest
        {
            [MessageBodyMember(Namespace = Namespace, Order = 0)] public ServiceModelSessionToken serviceModelSessionToken;
            [MessageBodyMember(Namespace = Namespace, Order = 1)] public ModelDataAccessToken dataAccessToken;
            [MessageBodyMember(Namespace = Namespace, Order = 2)] public Guid clientModelIdToRegister;
        }

        [MessageContract(WrapperName = "EndReadDataResponse", WrapperNamespace = Namespace, IsWrapped = true)]
        public class EndReadDataResponse
        {
        }
        #endregion

        private class Fault : Exception
        {
            public Fault(object detail) : base(detail.GetType().Name)
            {
                Detail = detail;
            }

            public object Detail { get; }
        }

        public void Handle(HttpListenerContext context)
        {
            var action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            var operation = action.StartsWith(ActionPrefix) ? action.Substring(ActionPrefix.Length) : action;
            Message request = Message.CreateMessage(XmlReader.Create(context.Request.InputStream), int.MaxValue, MessageVersion.Soap11);
            Message reply;
            try
            {
                if (context.Request.Headers["Authorization"] != "Bearer " + settings.Token)
                {
                    throw new Fault(new UnauthorizedResourceFault());
                }
                switch (operation)
                {
                    case "BeginReadDataV2":
                        reply = Reply(BeginReadData(Read<BeginReadDataRequestMessage>(request, action)), action);
                        break;
                    case "GetDataURIsList":
                        var list = Read<GetDataURIsListRequest>(request, action);
                        reply = Reply(new GetDataURIsListResponse { GetDataURIsListResult = SignedUris(list.dataAccessToken, list.resoureInfo) }, action);
                        break;
                    case "GetDataURI":
                        var one = Read<GetDataURIRequest>(request, action);
                        reply = Reply(new GetDataURIResponse { GetDataURIResult = SignedUris(one.dataAccessToken, new[] { one.resoureInfo }).Values.Single() }, action);
                        break;
                    case "EndReadData":
                        reads.TryRemove(Read<EndReadDataRequest>(request, action).dataAccessToken.AccessGuid.GUID, out _);
                        reply = Reply(new EndReadDataResponse(), action);
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        return;
                }
            }
            catch (Fault fault)
            {
                reply = Message.CreateMessage(MessageVersion.Soap11, FaultCode.CreateSenderFaultCode(new FaultCode(fault.Message, Namespace)),
                    fault.Message, fault.Detail, action + fault.Message);
                reply.Headers.Clear();
                context.Response.StatusCode = 500;
            }

            context.Response.ContentType = "text/xml; charset=utf-8";
            using (var writer = XmlDictionaryWriter.CreateTextWriter(context.Response.OutputStream))
            {
                reply.WriteMessage(writer);
            }
        }

        private static T Read<T>(Message message, string action) => (T)TypedMessageConverter.Create(typeof(T), action).FromMessage(message);

        private static Message Reply<T>(T body, string action)
        {
            var reply = TypedMessageConverter.Create(typeof(T), action + "Response").ToMessage(body, MessageVersion.Soap11);
            reply.Headers.Clear();
            return reply;
        }

        /// <summary>
        /// The versions after the requested starting one, up to the requested last one. The starting
        /// version must be in the model's history (same number and episode), else the model was
        /// rolled back.
        /// </summary>
        private BeginReadDataResponseMessage BeginReadData(BeginReadDataRequestMessage request)
        {
            var model = request.SessionToken.ModelIdentity.IdentityGUID.GUID;
            var versions = data.Versions(model) ?? throw new Fault(new ModelMissingFault());
            var from = request.RequestedVersionFrom.Version.Version;
            if (from > 0)
            {
                var start = versions.FirstOrDefault(v => v.Number == from);
                if (start == null || start.Episode != request.RequestedVersionFrom.HistoryCheckInfo.LatestEpisodeGuid.GUIDValue.GUID)
                {
                    throw new Fault(new ModelIncompatibleRollbackFault());
                }
            }

            // A session for a version URN reads up to that version.
            var to = Gateway.ParseVersionUrn(request.SessionToken.ModelVersionUrn)?.Number ?? int.MaxValue;
            var selected = versions.Where(v => v.Number > from && v.Number <= request.RequestedVersionTo.Version.Version && v.Number <= to).ToList();
            var map = new ModelDataResourceMap();
            if (selected.Count == 0)
            {
                return new BeginReadDataResponseMessage { ModelDataResourceMap = map, DataAccessToken = ModelDataAccessToken.ModelDataAccessNoUpdateToken };
            }

            var files = new Dictionary<string, string>();
            foreach (var version in selected)
            {
                var resources = version.Resources().ToList();
                map[version.ToModelVersion()] = resources
                    .Select(r => new KeyValuePair<ModelDataResourceInfo, ModelDataResourceMetadata>(r.Info, new ModelDataResourceMetadata((ulong)new FileInfo(r.Path).Length)))
                    .ToList();
                resources.ForEach(r => files[ResourceKey(r.Info)] = r.Path);
            }
            var token = new ModelDataAccessToken(new GUIDValue(Guid.NewGuid()), new EpisodeGuid(new GUIDValue(selected.Last().Episode)));
            reads[token.AccessGuid.GUID] = files;
            return new BeginReadDataResponseMessage { ModelDataResourceMap = map, DataAccessToken = token };
        }

        private Dictionary<string, Uri> SignedUris(ModelDataAccessToken token, IEnumerable<ModelDataResourceInfo> resources)
        {
            if (token == null || !reads.TryGetValue(token.AccessGuid.GUID, out var files))
            {
                throw new Fault(new ModelDataAccessTokenInvalidFault());
            }
            return resources.ToDictionary(ResourceKey, r => files.TryGetValue(ResourceKey(r), out var path)
                ? signer.Sign(data.Relative(path))
                : throw new Fault(new ModelMissingFault()));
        }
    }
}
