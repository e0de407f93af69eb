/*
 * Service error body; ErrorOf fills one from the status when the reply has no body.
 */
using System;
using System.Collections.Generic;

namespace QuabeVan.Models
{
    public class ErrorResponse
    {
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }

        public IEnumerable<FieldError> FieldErrors { get; set; }
    }
}
