// Stand-in for Fluent.Ribbon (not the real library): ThemeManager keeps accents and themes by
// name and puts their resource dictionaries into the application's resources.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Fluent
{
    public class Accent
    {
        private readonly Uri _source;
        private ResourceDictionary _resources;

        public Accent(string name, Uri resourceAddress)
        {
            Name = name;
            _source = resourceAddress;
        }

        public string Name { get; }

        /// <summary>Loaded on first use, when the application that owns the URI is running.</summary>
        public ResourceDictionary Resources => _resources ?? (_resources = new ResourceDictionary { Source = _source });
    }

    public class AppTheme
    {
        public AppTheme(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }
        public ResourceDictionary Resources { get; }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, Accent> Accents = new Dictionary<string, Accent>();
        private static readonly Dictionary<string, AppTheme> AppThemes = new Dictionary<string, AppTheme>
        {
            { "BaseLight", new AppTheme("BaseLight", BaseColors(Colors.White, Colors.Black)) },
            { "BaseDark", new AppTheme("BaseDark", BaseColors(Colors.Black, Colors.White)) },
        };
        private static ResourceDictionary _appliedAccent, _appliedTheme;

        private static ResourceDictionary BaseColors(Color white, Color black) => new ResourceDictionary
        {
            { "WhiteColor", white }, { "BlackColor", black },
            { "WhiteBrush", new SolidColorBrush(white) }, { "BlackBrush", new SolidColorBrush(black) },
        };

        /// <summary>False when the name is already taken.</summary>
        public static bool AddAccent(string name, Uri resourceAddress)
        {
            if (Accents.ContainsKey(name)) return false;
            Accents.Add(name, new Accent(name, resourceAddress));
            return true;
        }

        /// <summary>Null for a name that was never added.</summary>
        public static Accent GetAccent(string accentName) => Accents.TryGetValue(accentName, out var accent) ? accent : null;

        public static AppTheme GetAppTheme(string appThemeName) => AppThemes.TryGetValue(appThemeName, out var theme) ? theme : null;

        /// <summary>Replaces the accent and theme dictionaries applied before; a null accent or theme is not applied.</summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            var merged = app.Resources.MergedDictionaries;
            if (newTheme != null)
            {
                merged.Remove(_appliedTheme);
                merged.Add(_appliedTheme = newTheme.Resources);
            }
            if (newAccent != null)
            {
                merged.Remove(_appliedAccent);
                merged.Add(_appliedAccent = newAccent.Resources);
            }
        }
    }
}
