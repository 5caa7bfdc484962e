using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using System.Linq;

using System.ServiceModel;
using System.Xml.Serialization;
using Autodesk.Revit.RS.Common.ClientServer.DataContract;

namespace Autodesk.C4R.Model.Common.ClientServer.DataContract.Message
{
    /// <summary>
    /// Request message for get <see cref="ModelDataResourceMap"/>
    /// </summary>
    [MessageContract(WrapperName = "BeginReadDataRequestMessage", WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message",
        IsWrapped = true)]
    public class BeginReadDataRequestMessage : ModelSessionTokenRequestMessage
    {
        /// <summary>
        /// Read types bitmap. See <see cref="ReadDataOption"/>
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public ReadDataOption ReadOption { get; set; }

        /// <summary>
        /// If this option is specified, only the increment from requestedVersionFrom to requestedVersionTo is returned
        /// Otherwise all resources required for the model are returned
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 1)]
        public ModelVersion RequestedVersionFrom { get; set; }

        /// <summary>
        /// To be used in combination with requestedVersionFrom , if requestedVersionFrom is not specified the latest version will be used
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 2)]
        public ModelVersion RequestedVersionTo { get; set; }
    }

    /// <summary>
    /// Response message for read data
    /// </summary>
    [MessageContract(WrapperName = "BeginReadDataResponseMessage",
        WrapperNamespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", IsWrapped = true)]
    public class BeginReadDataResponseMessage
    {
        /// <summary>
        /// Resource file map. <see cref="ModelDataResourceMap"/>
        /// </summary>
        [MessageBodyMember(Name = "ModelDataResourceMap", Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 0)]
        public ModelDataResourceMap ModelDataResourceMap { get; set; }

        /// <summary>
        /// Contains information for retrieving resource info specified in resource file map
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 1)]
        public ModelDataAccessToken DataAccessToken { get; set; }

        /// <summary>
        /// True indicates there are conflicts between previous versions, i.e.
        /// 1. The workset elements in the version specified in BeginReadData are modified in later band models
        /// 2. The config option is different as the options used in the last read data request
        /// </summary>
        [MessageBodyMember(Namespace = "http://Autodesk.Revit.RS.Common.ClientServer.DataContract.Message", Order = 2)]
        public bool PossibleConflictsExist { get; set; }
    }
}
