using System;
using LorroTro.DeviceFramework;

namespace LorroTro.App.Extended.DeviceFramework
{
    public class Characteristic : LorroTro.DeviceFramework.Characteristic
    {
        /// <summary>
        /// Beep characteristic identifier.
        /// </summary>
        public static Guid Beep = new Guid("6de145db-2596-422c-be5d-cf8114f6b4d8");

        public static CharacteristicType TypeCodeFromValue(Object value)
        {
            // Only exact boxed bool, int and double are recognised; a long, float, decimal or
            // string falls through to String.
            if (value is bool)
            {
                return CharacteristicType.Boolean;
            }
            else if (value is int)
            {
                return CharacteristicType.Integer;
            }
            else if (value is double)
            {
                return CharacteristicType.Double;
            }
            // Null also ends here, because a type test on null is false.
            return CharacteristicType.String;
        }

        public Characteristic(Service service) : base(service)
        {            }
    }
}
