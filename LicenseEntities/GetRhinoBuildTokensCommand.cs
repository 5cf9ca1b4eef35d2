/*
 * Request for listing build tokens; it carries no data beyond what Command provides.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class GetRhinoBuildTokensCommand : Command
    {
    }
}
