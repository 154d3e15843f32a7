/*
 * Holds upload limits and file-name checks: a size limit in bytes that can be configured, an
 * extension allow-list compared ignoring case, a list of MIME types, and a helper that cuts a
 * client-supplied name down to a bare file name with invalid characters replaced.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace WebPortal.Helpers
{
    public static class UploadedFileHelper
    {
        public static long MaxFileSizeInMegabytes
        {
            get
            {
                // Uses integer division by 1048576. Since MaxFileSize is only set from whole
                // megabytes here, the value converts back exactly, for example 20971520 gives 20.
                return MaxFileSize / 1048576;
            }
        }

        public const long DefaultMaxFileSizeInMegabytes = 20;
        /// <summary>
        /// The default is 20 * 1024 * 1024 = 20971520 bytes.
        /// </summary>
        public static long MaxFileSize { get; private set; } = DefaultMaxFileSizeInMegabytes * 1024 * 1024;

        
        public static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".gif", ".jpg", ".jpeg", ".png", ".bmp", ".webp", ".heic", ".tiff",
            ".ico",
            ".doc", ".docx",
            ".xls", ".xlsx",
            ".txt"
        };
        
        /// <summary>
        /// MIME types matching AllowedExtensions. Any comparison against this list is done by
        /// callers.
        /// </summary>
        public static string[] AllowedFileTypes = new string[] 
        {
            // image types
            "image/gif", "image/jpeg", "image/png", "image/bmp", "image/webp", "image/heic", "image/tiff",
            "image/x-icon",
            // doc types
            "application/msword",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "application/vnd.ms-excel",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            // text
            "text/plain"
        };
    
        public static string SanitizeFileName(string fileName)
        {
            // GetFileName drops any directory part, so "..\..\a.txt" becomes "a.txt". Remaining
            // invalid characters become '_', and the length stays the same.
            fileName = Path.GetFileName(fileName);

            char[] invalidChars = Path.GetInvalidFileNameChars();

            return new string(fileName.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }
                
        public static bool IsAllowedExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            // GetExtension returns only the last extension, dot included. "report.txt.exe" yields
            // ".exe" and is rejected, and a name with no extension yields an empty string, which
            // is not in the set.
            string extension = Path.GetExtension(fileName);
            return AllowedExtensions.Contains(extension);
        }

        public static void ConfigureMaxFileSizeInMegabytes(long maxFileSizeInMegabytes)
        {
            // The value is used as given, so 0 sets a limit of zero bytes.
            MaxFileSize = maxFileSizeInMegabytes * 1024 * 1024;
        }
    }
}
