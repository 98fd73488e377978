using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// Helpers of the drive definitions
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Name of the file in the drive, built from the document's data
        /// </summary>
        public static string GenerateSmfFileName(this IFile file)
        {
            return GenerateSmfFileName(file.DocumentDate, file.DocumentKind, file.DocumentNumber, file.Version, file.FileName);
        }

        public static string GenerateSmfFileName(this SdFileRecord file)
        {
            return GenerateSmfFileName(file.DocumentDate, (DocumentKind)file.DocumentKind, file.DocumentNumber, file.Version, file.FileName);
        }

        private static string GenerateSmfFileName(DateTime date, DocumentKind kind, string number, int version, string fileName)
        {
            return $"{date:yyyyMMdd}_{(short)kind}_{number}_{version}_{fileName}";
        }

        /// <summary>
        /// Converts a label value; an empty value gives the default, dates are read as "dd-MM-yyyy",
        /// enum values by name or by number
        /// </summary>
        public static T Cast<T>(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return default(T);
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), value);
            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.ParseExact(value, "dd-MM-yyyy", CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Labels from the stored custom labels, "code#value" entries separated by ';'
        /// </summary>
        public static List<string> GetCustomLabelsFromString(this string customLabels)
        {
            return (customLabels ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => Labels.Prefix + x).ToList();
        }

        public static List<string> GetCustomLabelsFromDict2ListOfStrings(this Dictionary<string, string> customLabels)
        {
            return (customLabels ?? new Dictionary<string, string>()).Select(x => $"{Labels.Prefix}{x.Key}#{x.Value}").ToList();
        }
    }
}
