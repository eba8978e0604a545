/*
 * Maps a flag to its clock-format title: true gives the twenty-four-hour title and false the
 * twelve-hour title.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.Dictionaries
{
    public static class TimeFormatDictionaries
    {
        public static Dictionary<bool, string> Titles { get; } = new Dictionary<bool, string>
        {
            { true, Resources.TitleTwentyFourHour },
            { false,Resources.TitleTwelveHour }
        };
    }
}
