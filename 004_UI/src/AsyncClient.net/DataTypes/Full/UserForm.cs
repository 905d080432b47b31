using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class UserForm
    {
        public UserForm()
        {
            Controls = new List<Control>();
        }

        public List<Control> Controls { get; set; }
        public uint IdDialog { get; set; }
        public string StringParam { get; set; }
        public int FormRole { get; set; }
    }
}
