/*
 * Reply listing build tokens as an enumerable of RhinoBuildToken, derived from Response.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
    [Serializable]
    public class GetRhinoBuildTokensResponse : Response
    {
        public IEnumerable<RhinoBuildToken> Result { get; set; }
    }
}
