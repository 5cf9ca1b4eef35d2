/*
 * Serializable Command with no fields, unlike the 2 variant with its UserId.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetAvailableSystemRegistrationsCommand : Command
  {
    public GetAvailableSystemRegistrationsCommand()
    {
    }
  }
}
