/*
 * Request payload naming one build token to delete by its integer Id.
 */
using System;

namespace LicenseEntities
{
    [Serializable]
    public class DeleteRhinoBuildTokenCommand : Command
    {
        public int Id { get; set; }
    }
}
