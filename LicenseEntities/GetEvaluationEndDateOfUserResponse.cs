/*
 * Serializable Response with a non-nullable DateTime, so DateTime.MinValue unless assigned.
 */
using System;

namespace LicenseEntities
{
  [Serializable]
  public class GetEvaluationEndDateOfUserResponse : Response
  {
    public DateTime EvaluationEndDate { get; set; }
  }
}
