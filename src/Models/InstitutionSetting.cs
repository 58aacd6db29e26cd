/*
 * Holds one institution setting value located by area, section and label names, with an optional
 * person id and its creation and revision times.
 */
using System;

namespace Tormevo.PowerCampus.Administration.Models
{
    public class InstitutionSetting
    {
        public string AreaName { get; set; }

        public string SectionName { get; set; }

        public string LabelName { get; set; }

        public string Setting { get; set; }

        public int? PersonId { get; set; }

        public DateTime CreateDatetime { get; set; }

        public DateTime RevisionDatetime { get; set; }
    }
}
