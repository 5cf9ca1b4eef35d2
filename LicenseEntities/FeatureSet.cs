/*
 * Named, versioned group of feature strings; Features is a HashSet, so duplicate names collapse,
 * and it stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace LicenseEntities
{
    [System.Serializable]
    public class FeatureSet
    {
        public string Name { get; set; }
        public bool Default { get; set; }
        public string Version { get; set; }
        public HashSet<string> Features { get; set; }
    }
}
