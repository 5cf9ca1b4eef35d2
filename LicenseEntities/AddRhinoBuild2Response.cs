/*
 * Reply to adding a build, carrying one integer Id, derived from Response.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class AddRhinoBuild2Response : Response
    {
        public int Id { get; set; }
    }
}
