/*
 * Converts schema input types into Android text input flags. Each flag combines a class bit with
 * optional variation or flag bits; for example, NumberDecimal is ClassNumber ORed with
 * NumberFlagDecimal, and Name is ClassText with TextFlagCapWords.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Schema;
using TextInputTypes = Android.Text.InputTypes;

namespace LorroTro.App.Droid.Dictionaries
{
    public static class InputTypeDictionaries
    {
        /*
         * Input Types
         */
        public static Dictionary<InputType, TextInputTypes> InputTypes { get; } = new Dictionary<InputType, TextInputTypes>()
        {
            { InputType.Default, TextInputTypes.ClassText },
            { InputType.EmailAddress, TextInputTypes.ClassText | TextInputTypes.TextVariationEmailAddress },
            { InputType.Name, TextInputTypes.ClassText | TextInputTypes.TextFlagCapWords },
            { InputType.Number, TextInputTypes.ClassNumber },
            { InputType.NumberDecimal, TextInputTypes.ClassNumber | TextInputTypes.NumberFlagDecimal },
            { InputType.PhoneNumber, TextInputTypes.ClassPhone },
            { InputType.Uri, TextInputTypes.ClassText | TextInputTypes.TextVariationUri },
        };
    }
}
