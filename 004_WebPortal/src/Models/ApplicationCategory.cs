/*
 * Pairs a category name with the application assignments listed under it.
 */
using System.Collections.Generic;

namespace WebPortal.Models
{
    public class ApplicationCategory
    {
        public string Name { get; set; }
        public List<WebPortal.Common.Models.ApplicationAssignment> Applications { get; set; }
    }
}
