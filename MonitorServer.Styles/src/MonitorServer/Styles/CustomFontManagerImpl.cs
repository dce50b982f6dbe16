/*
 * Sets up CJK font handling for Avalonia with SkiaSharp. ApplyChineseFontFix runs only when the
 * thread culture's language is "zh". It then builds an instance and registers its default family
 * and its five candidate families, in order, as font fallbacks. The instance methods resolve
 * families through SKFontManager. Any family that is missing or cannot be matched falls back to
 * the OS-dependent default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Skia;
using SkiaSharp;

namespace MonitorServer.Styles
{
    public class CustomFontManagerImpl
    {
        private readonly string _defaultFamilyName;
        private readonly string[] _customTypefaces;
        /// <summary>
        /// Evaluated per instance from the current culture; for example a Chinese culture gives
        /// "zho" then "zh", which Skia uses as language hints.
        /// </summary>
        private readonly string[] _bcp47 =
        {
            CultureInfo.CurrentCulture.ThreeLetterISOLanguageName,
            CultureInfo.CurrentCulture.TwoLetterISOLanguageName
        };

        /// <summary>
        /// Sets the default family and fallbacks only when the current thread's culture language is
        /// "zh".
        /// </summary>
        public static AppBuilder ApplyChineseFontFix(AppBuilder builder)
        {
            if ("zh" == Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName?.ToLowerInvariant())
            {
                // Avalonia 11 takes the default family and the fallbacks through FontManagerOptions.
                var fix = new CustomFontManagerImpl();
                builder.With(new FontManagerOptions
                {
                    DefaultFamilyName = fix.GetDefaultFontFamilyName(),
                    FontFallbacks = fix._customTypefaces.Select(name => new FontFallback { FontFamily = new FontFamily(name) }).ToArray()
                });
            }
            return builder;
        }

        public CustomFontManagerImpl()
        {
          
            // The list order is the fallback order passed to FontManagerOptions.
            _customTypefaces = new string[] { "Microsoft YaHei", "Simsun", "苹方-简", "宋体-简" , "Noto Sans CJK SC"};

            _defaultFamilyName= "Noto Sans CJK SC";

            // Windows gets its own default family; Linux and every other OS keep the initial
            // value.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _defaultFamilyName = "Microsoft YaHei";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _defaultFamilyName = "Noto Sans CJK SC";
            }
        }
       
        public string GetDefaultFontFamilyName()
        {
            return _defaultFamilyName;
        }

        /// <summary>
        /// Always reports only the custom list, whatever checkForUpdates is.
        /// </summary>
        public IEnumerable<string> GetInstalledFontFamilyNames(bool checkForUpdates = false)
        {
            return _customTypefaces;
        }

        public bool TryMatchCharacter(int codepoint, FontStyle fontStyle, FontWeight fontWeight, FontFamily fontFamily,
            CultureInfo culture, out Typeface typeface)
        {
            var font = SKFontManager.Default;
            // Weight and style are cast by numeric value to Skia's enums.
            var match = font.MatchCharacter(fontFamily?.Name, (SKFontStyleWeight)fontWeight, SKFontStyleWidth.Normal, (SKFontStyleSlant)fontStyle, _bcp47, codepoint);

            string name = match?.FamilyName;

            // Skia found no family covering the code point, so the default family is used and the
            // method always returns true.
            if (name is null)
            {
                name = _defaultFamilyName;
            }

            typeface = new Typeface(name, fontStyle, fontWeight);

            return true;
        }

        public IGlyphTypeface CreateGlyphTypeface(Typeface typeface)
        {
            SKTypeface skTypeface = null;

            var name = typeface.FontFamily.Name;

            // The "$Default" alias and one specific family name are both redirected to the default
            // family.
            if (name == "$Default" || name == "微软雅黑")
            {
                skTypeface = SKTypeface.FromFamilyName(_defaultFamilyName);
            }
            else
            {
                skTypeface = SKTypeface.FromFamilyName(typeface.FontFamily.Name, (SKFontStyleWeight)typeface.Weight,
                    SKFontStyleWidth.Normal, (SKFontStyleSlant)typeface.Style);
            }

            // FromFamilyName returned nothing, so the default family is used instead.
            if (skTypeface is null)
            {
                skTypeface = SKTypeface.FromFamilyName(_defaultFamilyName);
            }

            // The Avalonia Typeface is rebuilt from the resolved Skia family name while keeping
            // the requested style and weight.
            return new Typeface(skTypeface.FamilyName, typeface.Style, typeface.Weight).GlyphTypeface;
        }
    }
}
