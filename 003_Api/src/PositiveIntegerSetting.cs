/*
 * Text setting that accepts any invariant-culture integer that fits in Int32 and is not negative,
 * so "0" and "42" pass while "-1", "1.5" and "3000000000" fail.
 */
using System;
using System.Globalization;

namespace Api
{
   public class PositiveIntegerSetting : TextSetting
   {
      public PositiveIntegerSetting()
      {
         ObjType = (int)Common.Enums.SettingType.PositiveInteger;
      }

      public override bool IsValidValue(string value)
      {
         //Should be integer
         if (!Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue))
         {
            return false;
         }

         //Should be positive
         if (intValue < 0)
         {
            return false;
         }

         return true;
      }
   }
}
