using System;
using System.Reflection;
using System.ComponentModel;

public sealed class EnumHelper
{
    /// <summary>
    /// Returns the Description attribute text of an enum value, or its member name when no
    /// attribute is present.
    /// </summary>
    public static string Description(Enum en)
    {
        Type type = en.GetType();                             // Get Enumerated Type
        // Looks the member up by name, so a value with no named member (for example a combined or
        // out-of-range value) gives the name-fallback path.
        MemberInfo[] memInfo = type.GetMember(en.ToString()); // Get members of the Enumerated type using member name

        if (memInfo != null && memInfo.Length > 0)
        {
            object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false); //Get all custom attributes of the member.

            if (attrs != null && attrs.Length > 0) //check if attributes available
                return ((DescriptionAttribute)attrs[0]).Description;
        }

        return en.ToString();
    }
}
