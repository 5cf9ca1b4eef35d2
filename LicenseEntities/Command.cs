/*
 * Serializable, field-less base class that every request message type here derives from.
 */
using System;
using System.Security.Cryptography;

namespace LicenseEntities
{
  [Serializable]
  public class Command
  {
    public Command()
    {
    }
  }
}
