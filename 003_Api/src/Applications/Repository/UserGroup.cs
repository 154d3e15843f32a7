/*
 * Name and assigned application section names shared by users and groups; the set compares
 * case-sensitively.
 */
using System.Collections.Generic;

namespace Api.Applications.Repository
{
    internal class UserGroup
    {
        internal string Name { get; set; }
        internal HashSet<string> AssociatedApplicationNames { get; set; } = new HashSet<string>();
    }
}
