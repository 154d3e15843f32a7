namespace Api
{
    /// <summary>
    /// Who an application is assigned to: the keys users, groups and servers of its App section.
    /// </summary>
    public enum AssignmentType
    {
        User,
        Group,
        Server,
    }
}
