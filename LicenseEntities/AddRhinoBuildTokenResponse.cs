/*
 * Reply to adding a token, carrying its integer Id, derived from Response.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class AddRhinoBuildTokenResponse : Response
    {
        public int Id { get; set; }
    }
}
