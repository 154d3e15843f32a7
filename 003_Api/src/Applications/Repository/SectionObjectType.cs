namespace Api.Applications.Repository
{
    public enum SectionObjectType
    {
        Application,
        Folder,
    }
}
