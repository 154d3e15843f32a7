/*
 * Text setting that accepts only "0x" followed by six hexadecimal digits, e.g. "0x1A2B3C"; parsing
 * with HexNumber rejects non-hex text such as "0x12345G".
 */
using System;
using System.Globalization;

namespace Api
{
   public class HexadecimalColorCodeSetting : TextSetting
   {
      public HexadecimalColorCodeSetting()
      {
         ObjType = (int)Common.Enums.SettingType.HexadecimalColorCode;
      }

      public override bool IsValidValue(string value)
      {
         //Should be like "0x" then 6 characters
         if(!value.StartsWith("0x") || value.Length != 8)
         {
            return false;
         }

         //Should be hexa
         if(!Int32.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
         {
            return false;
         }

         return true;
      }
   }
}
