/*
 * Repository user entry; name and assigned sections come from UserGroup.
 */
namespace Api.Applications.Repository
{
    internal class User : UserGroup
    {
        internal static readonly string _ALL_USERS = "_ALL_USERS";
    }
}
