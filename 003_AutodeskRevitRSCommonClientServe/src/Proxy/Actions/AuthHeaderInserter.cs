/*
 * Stamps outgoing WCF requests with an HTTP Authorization header. The header comes from one static
 * string shared by every instance, so setting OAuthHeader once affects every channel that has an
 * inserter attached. Replies pass through untouched.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    public class AuthHeaderInserter : IClientMessageInspector
    {
        /// <summary>
        /// Gets or sets the o auth header.
        /// </summary>
        /// <value>
        /// The o auth header.
        /// </value>
        public static string OAuthHeader { get; set; }

        #region IClientMessageInspector Members
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // While no header has been set, requests go out unchanged. Returning null means no
            // correlation state reaches AfterReceiveReply.
            if (OAuthHeader == null)
            {
                return null;
            }

            HttpRequestMessageProperty httpRequestMessage=null;
            var httpRequestProperty = HttpRequestMessageProperty.Name;
            if( request.Properties.ContainsKey(httpRequestProperty))
                httpRequestMessage = request.Properties[httpRequestProperty] as HttpRequestMessageProperty;

            // An existing HTTP request property is reused so headers already on it are kept. A new
            // one is created and registered only when none is present.
            if (httpRequestMessage == null)
            {
                httpRequestMessage = new HttpRequestMessageProperty();
                request.Properties.Add(httpRequestProperty, httpRequestMessage);

            }

            httpRequestMessage.Headers["Authorization"] = OAuthHeader;

            return null;
        }

        #endregion
    }
}
