/*
 * Repository group entry, holding a name and its assigned application sections through UserGroup.
 */
namespace Api.Applications.Repository
{
    internal class Group : UserGroup
    {
        
    }
}
