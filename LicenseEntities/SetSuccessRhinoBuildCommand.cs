/*
 * Request that sets a build's success flag, identifying the build by integer Id.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class SetSuccessRhinoBuildCommand : Command
    {
        public int Id { get; set; }
        public bool Success { get; set; }
    }
}
