/*
 * A choice setting that also carries a free-form CustomValue, empty by default, and reports the
 * ChoiceWithCustom type.
 */
namespace Api
{
   public class ChoiceWithCustomSetting : ChoiceSetting
   {
      public string CustomValue { get; set; } = string.Empty;

      public ChoiceWithCustomSetting(string[] availableChoices) : base(availableChoices)
      {
         ObjType = (int)Common.Enums.SettingType.ChoiceWithCustom;
      }
   }
}
