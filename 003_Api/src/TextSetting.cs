/*
 * Free-text setting whose validation accepts every value; the hexadecimal and positive-integer
 * settings narrow it.
 */
namespace Api
{
   public class TextSetting : Setting
   {
      public TextSetting() : base()
      {
         ObjType = (int)Common.Enums.SettingType.Text;
      }

      public override bool IsValidValue(string value)
      {
         return true;
      }
   }
}
