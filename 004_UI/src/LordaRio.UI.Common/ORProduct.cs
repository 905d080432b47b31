/*
 * Describes one product identified by a handle: its display name, the file extensions it accepts,
 * whether a command-line file-output resource exists for it, and an icon taken from an image list
 * and cached.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Common
{
    public class ORProduct
    {
        public ORProduct(string handle)
        {
            Handle = handle;
            // The name comes from ProductManager.ProductName, not from the handle, so every
            // instance gets the same name.
            Name = ProductManager.ProductName;
        }

        public string Name { get; set; }

        public string Handle { get; set; }

        public string[] SupportedExtensions { get; private set; }

        public ORProduct Self
        {
            get { return this; }
        }

        public override string ToString()
        {
            return Name;
        }

        public string Summary
        {
            get { return Name; }
        }

        public bool IsCommonDirSupported
        {
            // True when the resource App/Strings/CommandLine/FileOutput/ plus Handle reads as
            // non-empty; a missing entry falls back to the empty default and yields false.
            get { return
                (!string.IsNullOrEmpty(
                                      ProductManager.ReadResourceDefault(
                                                                         "App/Strings/CommandLine/FileOutput/" + Handle,
                                                                         "")));}
        }

        public void SetSupportedExtensions(string extensions)
        {                                          
            // Splitting "exe;dll" gives two entries; they are not trimmed, so a lookup must match
            // an entry exactly apart from letter case.
            SupportedExtensions = extensions.Split(';');
        }

        public bool IsExtensionSupported(string @extension)
        {
            // Before SetSupportedExtensions has been called, every extension is reported as
            // unsupported.
            if (SupportedExtensions != null)
                foreach (string ext in SupportedExtensions)
                {
                    if (string.Compare(ext, @extension, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                }
            return false;
        }

        private Icon _icon;

        public Icon GetIcon(ImageList iconList)
        {
            // return the product key or a default file icon
            var image = (iconList.Images[Handle + ".ico"] ?? iconList.Images["favicon.ico"]);
            // The first icon built is cached in _icon and returned on every later call, even when
            // another image list is passed.
            return _icon ?? (_icon = Icon.FromHandle(((Bitmap)image).GetHicon()));
        }
    }
}
