namespace Common.Enums
{
    /// <summary>
    /// The kind of a setting, written as ObjType in its JSON so that SettingConverter can build
    /// the right class again.
    /// </summary>
    public enum SettingType
    {
        Text,
        Choice,
        ChoiceWithCustom,
        HexadecimalColorCode,
        PositiveInteger,
    }
}
