using System;

namespace AsyncClient.DataTypes.Enums
{
    [Flags]
    public enum ViewMode
    {
        None = 0,
        VM_NONE = None,
        Html = 0x1,
        VM_HTML = Html,
        RTFa = 0x2,
        VM_RTF = RTFa,
        RTFw = 0x4,
        VM_PLAIN = 0x8,
        VM_TEXT = VM_PLAIN,
        Property = 0x10,
        Table = 0x20,
        VM_PROPERTIES = Table,
        Attachment = 0x40,
        VM_ATTACHMENTS = Attachment,
        Hex = 0x80,
        Image = 0x100,
        Source = 0x200,
        BODY_FILEPROP = 0x400,
        Unknown = 0x8000
    }
}
