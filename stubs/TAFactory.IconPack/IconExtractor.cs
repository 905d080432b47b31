// Stand-in for TAFactory.IconPack.IconExtractor: the engine library here carries no icon resources, so each id gets the system application icon.
using System.Drawing;

namespace TAFactory.IconPack
{
    public class IconExtractor
    {
        public IconExtractor(string fileName)
        {
        }

        public Icon GetIconById(int id)
        {
            return new Icon(SystemIcons.Application, 16, 16);
        }
    }
}
