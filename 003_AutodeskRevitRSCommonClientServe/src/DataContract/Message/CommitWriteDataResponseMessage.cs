using System.Collections.Generic;
using System.ServiceModel;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Response message of commit write data request.
    /// </summary>
    [MessageContract(WrapperName = "CommitWriteDataResponseMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class CommitWriteDataResponseMessage
    {
        /// <summary>
        /// The model updated.
        /// </summary>
        [MessageHeader(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message")]
        public ModelIdentity ModelIdentity { get; set; }
        /// <summary>
        /// The new paths information for all resources committed to model.
        /// </summary>
        [MessageBodyMember(Name = "ResourcePathInfoList", Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public IDictionary<string, ModelDataResourceInfo> ResourcePathInfoList { get; set; }
    }
}
