/*
 * Reply to a token deletion, reporting the outcome as a boolean Success.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class DeleteRhinoBuildTokenResponse : Response
    {
        public bool Success { get; set; }
    }
}
