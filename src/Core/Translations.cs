/*
 * Finds every embedded resource named with the translation prefix and the .json suffix, takes the
 * language name from between them, and adds the file's whole text to Jotunn's localization under
 * that name.
 */
using System;
using System.IO;
using System.Reflection;

namespace PaintBrush.Core
{
    // Loads the embedded translation files (one JSON file per language, named
    // after it) into Jotunn's localization.
    internal static class Translations
    {
        private const string ResourcePrefix = "PaintBrush.Translations.";
        private const string ResourceSuffix = ".json";

        public static void Load()
        {
            var localization = Jotunn.Managers.LocalizationManager.Instance.GetLocalization();
            var assembly = Assembly.GetExecutingAssembly();

            foreach (var resource in assembly.GetManifestResourceNames())
            {
                // Ordinal matching keeps resource names from being compared under culture rules;
                // any other resource is skipped.
                if (!resource.StartsWith(ResourcePrefix, StringComparison.Ordinal)) continue;
                if (!resource.EndsWith(ResourceSuffix, StringComparison.Ordinal)) continue;

                // Strips both ends, so "PaintBrush.Translations.English.json" gives "English".
                var name = resource.Substring(ResourcePrefix.Length, resource.Length - ResourcePrefix.Length - ResourceSuffix.Length);
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                {
                    localization.AddJsonFile(name, reader.ReadToEnd());
                }
            }
        }
    }
}
