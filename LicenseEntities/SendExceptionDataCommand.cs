/*
 * Serializable Command carrying exception details as one ExceptionData string.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class SendExceptionDataCommand : Command
  {
    public string ExceptionData { get; set; }
  }
}
