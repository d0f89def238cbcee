/*
 * Returns an enum value's Display description, found through the member named by ToString.
 * Combined flags such as "Pre, Post", undefined values and members without the attribute give an
 * empty string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Installer.Client.Core.Extensions;

public static class EnumExtensionMethods
{
    public static string GetDescription(this Enum genericEnum)
    {
        var genericEnumType = genericEnum.GetType();
        var memberInfo = genericEnumType.GetMember(genericEnum.ToString()).FirstOrDefault();
        var attribs = memberInfo?.GetCustomAttribute<DisplayAttribute>();
        return attribs?.GetDescription() ?? string.Empty;
    }
}
