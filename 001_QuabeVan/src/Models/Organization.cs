/*
 * Organization record bound from JSON, nesting its parent organization, its Address and the
 * caller's Privilege. Members typed object take any JSON value, arriving as a Json.NET token, a
 * primitive or null, so readers must check their type. Members typed int, bool, float or DateTime
 * are non-nullable: a JSON null for any of them makes Json.NET throw, and an absent one keeps its
 * default such as 0 or false.
 */
using System;

namespace QuabeVan.Models
{
    public class Organization
    {
        public string id { get; set; }
        public int refId { get; set; }
        public string name { get; set; }
        public string orgType { get; set; }
        public string orgProvidedId { get; set; }
        public string phone { get; set; }
        public object additionalData { get; set; }
        public string subscription { get; set; }
        public string status { get; set; }
        public bool showName { get; set; }
        public bool showAddress { get; set; }
        public bool odsiFlag { get; set; }
        public bool subjectSearchFlag { get; set; }
        public bool afrEnabledFlag { get; set; }
        public int afrMaxCameras { get; set; }
        /// <summary>
        /// Same type nested, so a chain of parents is read as deep as the JSON goes, ending in
        /// null.
        /// </summary>
        public Organization parentOrganization { get; set; }
        public Address address { get; set; }
        public object incidentCount { get; set; }
        public object tipManager { get; set; }
        public object dealer { get; set; }
        public object oem { get; set; }
        public Privilege privilege { get; set; }
        public string nameAndOrgProvidedId { get; set; }
        public string parentNameAndOrgName { get; set; }
        public object offerCode { get; set; }
        public object logo { get; set; }
        public object contractDate { get; set; }
        public object subscriptionRenewalDate { get; set; }
        public object regularQuota { get; set; }
        public object regularQuotaUsed { get; set; }
        /// <summary>
        /// Only the additional quota counters are ints; the matching regular counters are typed
        /// object, so they may hold null.
        /// </summary>
        public int additionalQuota { get; set; }
        public int additionalQuotaUsed { get; set; }
        public object discountedIncidents { get; set; }
        public object discountedIncidentsUsed { get; set; }
        public float discountPercent { get; set; }
        public object regularOdsiQuota { get; set; }
        public object regularOdsiQuotaUsed { get; set; }
        public int additionalOdsiQuota { get; set; }
        public int additionalOdsiQuotaUsed { get; set; }
        public object regularSubjectSearchQuota { get; set; }
        public object regularSubjectSearchQuotaUsed { get; set; }
        public int additionalSubjectSearchQuota { get; set; }
        public int additionalSubjectSearchQuotaUsed { get; set; }
        public object regularCombinedQuota { get; set; }
        public object regularCombinedQuotaUsed { get; set; }
        public int additionalCombinedQuota { get; set; }
        public int additionalCombinedQuotaUsed { get; set; }
        /// <summary>
        /// Parsed by Json.NET's date handling from the JSON text; a missing date stays
        /// DateTime.MinValue.
        /// </summary>
        public DateTime createdDate { get; set; }
        public DateTime lastModifiedDate { get; set; }
        public object sisenseInfo { get; set; }
        public object unlimitedIncidentsFlag { get; set; }
        public object unlimitedOdsiCasesFlag { get; set; }
        public object unlimitedSubjectSearchFlag { get; set; }
        public object unlimitedCombinedFlag { get; set; }
        public object combinedMetersFlag { get; set; }
        public object pilotFlag { get; set; }
    }
}
