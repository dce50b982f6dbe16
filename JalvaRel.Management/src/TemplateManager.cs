/*
 * Finds device templates by deserializing each *.set file under a Template folder beside the entry
 * assembly into an ExportDevice, and caches the list in a static field. Refresh clears the cache,
 * and the next read of Templates rescans the folder. A file that fails to deserialize is skipped;
 * a failure of the whole scan yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using netExtensionLib.Xml;

namespace JalvaRel.Management
{
    public static class TemplateManager
    {
        public const String TEMPLATEPATH = "Template";

        public static String GetBaseDir()
        {
            FileInfo thisFile = new FileInfo(Assembly.GetEntryAssembly().Location);

            return thisFile.Directory.FullName;
        }

        public static void Refresh()
        {
            _templates = null;
        }

        /// <summary>
        /// The field initializer runs the first scan when the type is initialized, before Templates
        /// is first read.
        /// </summary>
        private static IEnumerable<ExportDevice> _templates = LoadTemplates();

        public static IEnumerable<ExportDevice> Templates
        {
            get
            {
                if (_templates == null)
                {
                    _templates = LoadTemplates();
                }
                return _templates;
            }
        }

        public static IEnumerable<ExportDevice> LoadTemplates()
        {
            try
            {
                var result = new List<ExportDevice>();
                String templatePath = Path.Combine(GetBaseDir(), TEMPLATEPATH);
                if (Directory.Exists(templatePath))
                {
                    // AllDirectories includes subfolders, so templates nested anywhere under
                    // Template are found.
                    foreach (String setFile in Directory.GetFiles(templatePath, "*.set", SearchOption.AllDirectories))
                    {
                        try
                        {
                            ExportDevice exportDevice = setFile.FileDeserializeAs<ExportDevice>();
                            // Tag carries the source file path so code reading a template can
                            // locate the file it came from.
                            exportDevice.Tag = setFile;
                            result.Add(exportDevice);
                        }
                        catch { }
                    }
                }
                return result;
            }
            catch
            {
                return new ExportDevice[0];
            }
        }
    }
}
