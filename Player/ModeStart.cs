// --mode CLASS[,FIELD=VALUE...]: the part of a scene that holds a mode of its own (the validation scene's ModeGameValidation
// with the admin's login, the track, weather and game mode): the mode's object with its fields set as the scene holds them,
// and the application going over to it once the boot has loaded, as it goes over to its menu mode.
using System;
using System.Globalization;
using System.Reflection;

namespace Player
{
    public static class ModeStart
    {
        /// <summary>The --mode option's value, until the mode has started.</summary>
        public static string Pending;

        /// <summary>Once the boot has loaded its bundles, sets the fields of the mode CLASS's instance and makes it the
        /// application's mode (GotoMode at level 0). False while the boot still runs.</summary>
        public static bool StartAfterBoot(string spec)
        {
            if (ControlNode.GetRoot() == null || !State.Exists<MagicApplication>() || !State.Get<StateLoading>().IsLoaded()) return false;
            string[] parts = spec.Split(',');
            Type type = Type.GetType(parts[0] + ", Assembly-CSharp", true);
            object mode = typeof(State).GetMethod("Get").MakeGenericMethod(type).Invoke(null, null);
            for (int i = 1; i < parts.Length; i++)
            {
                string[] pair = parts[i].Split(new[] { '=' }, 2);
                FieldInfo field = type.GetField(pair[0], BindingFlags.Instance | BindingFlags.Public);
                field.SetValue(mode, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1])
                    : Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture));
            }
            typeof(State).GetMethod("GotoMode").MakeGenericMethod(type).Invoke(State.Get<MagicApplication>(), new object[] { 0 });
            return true;
        }
    }
}
