using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using System.ServiceModel.Dispatcher;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    // Dedicated IParameterInspector used to add a register consumer token as callParameter if requested
    public class OAuthDataParameterInspector : IParameterInspector
    {
        /// <summary>
        /// Holds no state, so one instance can serve all operations of an endpoint.
        /// </summary>
        public OAuthDataParameterInspector()
        {
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }

        /// <summary>
        /// Looks only at top-level inputs that are a session token or a request message holding
        /// one; any other argument goes through unchanged.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            if (inputs != null)
            {
                foreach (object input in inputs)
                {
                    if (input is ServiceSessionToken)
                    {
                        ServiceSessionToken sessionToken = input as ServiceSessionToken;

                        // Removes sensitive information from the session token (if need be)
                        removeSensitiveData(ref sessionToken);
                    }
                    else if (input is SessionTokenRequestMessage)
                    {
                        // SessionToken may be null here; the helper gets it without a check.
                        ServiceSessionToken sessionToken = (input as SessionTokenRequestMessage).SessionToken;

                        // Removes sensitive information from the session token (if need be)
                        removeSensitiveData(ref sessionToken);
                    }
                    else if (input is ModelSessionTokenRequestMessage)
                    {
                        ServiceSessionToken sessionToken = (input as ModelSessionTokenRequestMessage).SessionToken;

                        // Removes sensitive information from the session token (if need be)
                        removeSensitiveData(ref sessionToken);
                    }
                }
            }

            // Actually 'correlationState' is totally useless but we have to return something
            return null;
        }

        /// <summary>
        /// Gets the token by ref, but the callers use a local copy, so reassigning it would not
        /// change the outgoing argument.
        /// </summary>
        private void removeSensitiveData(ref ServiceSessionToken token)
        {
        }

    }
}
