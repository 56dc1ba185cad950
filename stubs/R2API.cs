// Stand-in for R2API, the modding library: the submodule attribute, LanguageAPI and the field reader.
using System;
using System.Reflection;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.strings[key] = value;
    }
}

namespace R2API.Utils
{
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules)
        {
        }
    }

    public static class Reflection
    {
        // Reads an instance or static field by name.
        public static T GetFieldValue<T>(this object instance, string fieldName) =>
            (T)instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(instance);
    }
}
