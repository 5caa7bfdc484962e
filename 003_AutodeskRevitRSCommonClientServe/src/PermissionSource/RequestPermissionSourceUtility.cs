/*
 * Validates a RequestsPack before use, returning false rather than throwing at the first
 * structural problem it finds: a null pack or request list, a null request, ID set or element ID,
 * two requests sharing a RequestId, or a null key or value in the readable element map.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace Autodesk.Revit.RS.Common.ClientServer.PermissionSource
{
    internal class RequestPermissionSourceUtility
    {
        // Checks for duplicate request and null element ID and info
        public static bool checkRequestsPack(RequestsPack reqestsPack)
        {
            if (reqestsPack == null || reqestsPack.Requests == null)
                return false;
            foreach (ElementPermissionRequest request in reqestsPack.Requests)
            {
                if (request == null || request.ElementIdSet == null)
                    return false;
                foreach (ElementPermissionId id in request.ElementIdSet)
                {
                    if (id == null)
                        return false;
                }
                // The duplicate check counts matches over the whole list, including the request
                // itself, so a unique RequestId yields 1; with IDs A, B, A the first pass reaches
                // 2 at the third entry and returns false.
                int counter = 0;
                foreach (ElementPermissionRequest innerRequest in reqestsPack.Requests)
                {
                    if (innerRequest != null && request.RequestId.Equals(innerRequest.RequestId))
                        counter++;
                    if (counter > 1)
                        return false;
                }
            }
            if (reqestsPack.ReadableElementInfoMap != null)
            {
                Dictionary<ElementPermissionId, ReadableElementInfo>.Enumerator it = reqestsPack.ReadableElementInfoMap.GetEnumerator();
                while (it.MoveNext())
                {
                    if (it.Current.Key == null)
                        return false;
                    if (it.Current.Value == null)
                        return false;
                }
            }
            return true;
        }
    }
}
