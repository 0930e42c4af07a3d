/*
 * Color choices whose Description attributes give display names through EnumHelper.Description.
 */
using System.ComponentModel;

public enum UserColors
{
    [Description("Burnt Orange")]
    BurntOrange = 1,
    [Description("Bright Pink")]
    BrightPink,
    [Description("Dark Green")]
    DarkGreen,
    [Description("Sky Blue")]
    SkyBlue
}
