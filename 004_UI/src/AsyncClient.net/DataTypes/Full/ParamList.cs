using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class ParamList
    {
        public ParamList()
        {
            Params = new List<InitParam>();
        }

        public List<InitParam> Params { get; set; }
    }
}
