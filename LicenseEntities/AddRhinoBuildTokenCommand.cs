/*
 * Request payload, derived from Command, giving a token's name, value and IsSpecial flag.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class AddRhinoBuildTokenCommand : Command
    {
        public string Name { get; set; }
        public string Token { get; set; }
        public bool IsSpecial { get; set; }
    }
}
