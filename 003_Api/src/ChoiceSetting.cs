/*
 * Models a setting limited to a fixed list of string choices: a value is valid only if it equals
 * one of them exactly, and a choice is shown through the "SettingsDefs" translations.
 */
namespace Api
{
   public class ChoiceSetting : Setting
   {      
      public string[] AvailableChoices;

      public ChoiceSetting() : base()
      {
         ObjType = (int)Common.Enums.SettingType.Choice;
      }

      internal ChoiceSetting(string[] availableChoices) : base()
      {
         AvailableChoices = availableChoices;
         ObjType = (int)Common.Enums.SettingType.Choice;
      }

      public override bool IsValidValue(string value)
      {
         foreach (var availableChoice in AvailableChoices)
         {
            if (availableChoice == value)
            {
               return true;
            }
         }

         return false;
      }

      public string TranslateAvailableChoice(string availableChoice)
      {
         // "yes" and "no" use their own shared translation keys instead of the per-setting list.
         if(availableChoice == "yes" || availableChoice == "no")
         {
            return Lang.Translate("SettingsDefs", availableChoice);
         }
         else
         {
            for (int i = 0; i < AvailableChoices.Length; i++)
            {
               if (AvailableChoices[i] == availableChoice)
               {  
                  // The entry Name + "--choices" holds one label per choice, '|'-separated in
                  // AvailableChoices order, so index i picks the label; e.g. choices {"a","b"}
                  // with text "Alpha|Beta" give "Beta" for "b". An entry with a single label is
                  // ignored and the raw choice is returned.
                  string[] translatedChoices = Lang.Translate("SettingsDefs", Name + "--choices").Replace("%PRODUCT%", Product.Name).Split('|');
                  if(translatedChoices.Length > 1 && translatedChoices.Length > i)
                  {
                     return translatedChoices[i];
                  }
               }
            }
         }

         return availableChoice;
      }
   }
}
