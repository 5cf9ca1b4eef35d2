/*
 * A serializable record of a named token with an id and a special flag.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class RhinoBuildToken
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public bool IsSpecial { get; set; }
    }
}
