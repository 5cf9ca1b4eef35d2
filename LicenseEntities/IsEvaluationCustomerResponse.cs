/*
 * Serializable Response with a boolean IsEvaluationCustomer, false unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class IsEvaluationCustomerResponse : Response
  {
    public bool IsEvaluationCustomer { get; set; }
  }
}
