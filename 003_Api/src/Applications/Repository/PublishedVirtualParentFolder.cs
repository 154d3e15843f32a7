/*
 * The "Parent" entry GetAll puts first in a folder's contents, with a lazily loaded icon; any two
 * instances compare equal.
 */
using System.Drawing;
using System.IO;

namespace Api.Applications.Repository
{
    internal class PublishedVirtualParentFolder : PublishedItem
    {
        private Icon icon; 
        internal override Icon Icon 
        {
            get
            {
                if (icon == null)
                {
                    try
                    {
                        icon = Icon.ExtractAssociatedIcon(Path.Combine(Product.UserDesktopFilesPath, @"icons\arrow_up.ico"));
                    }
                    catch
                    {
                        // Any exception while loading arrow_up.ico falls back to default.ico; a
                        // failure there propagates to the caller.
                        icon = Icon.ExtractAssociatedIcon(Path.Combine(Product.UserDesktopFilesPath, @"icons\default.ico"));
                    }
                }
                return icon; 
            }
        }
        public override bool Equals(PublishedItem other)
        {
            return other != null && other is PublishedVirtualParentFolder;
        }
    }
}
