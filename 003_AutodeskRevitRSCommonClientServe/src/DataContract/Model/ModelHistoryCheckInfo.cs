/*
 * Carries the latest episode GUID and the client model GUID as settable data members, and has a
 * readable text form.
 */
using System;

using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// Used to store the latest episode guid and the client model guid.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelHistoryCheckInfo
    {
        [DataMember(Name = "LatestEpisodeGuid")]
        public EpisodeGuid LatestEpisodeGuid { get; set; }

        [DataMember(Name = "ClientModelGuid")]
        public GUIDValue ClientModelGuid { get; set; }

        public ModelHistoryCheckInfo() { }

        public ModelHistoryCheckInfo(EpisodeGuid latestEpisodeGuid, GUIDValue clientModelGuid)
        {
          LatestEpisodeGuid = latestEpisodeGuid;
          ClientModelGuid = clientModelGuid;
        }

        /// <summary>
        /// String.Format writes a null LatestEpisodeGuid as empty text. ClientModelGuid is a
        /// struct, so it always formats through GUIDValue.ToString with its GUID prefix. The
        /// episode part reads EpisodeGuid followed by that prefixed GUID.
        /// </summary>
        public override string ToString()
        {
            return String.Format("ModelHistoryCheckInfo(LatestEpisodeGuid > {0}, ClientModelGuid > {1})",
                                 LatestEpisodeGuid, ClientModelGuid);
        }
    }
}
