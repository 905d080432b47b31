using System;

namespace AsyncClient.DataTypes.Full
{
    public class InjectionData
    {
        public InjectionData(ObjId id, ObjId injectionId, uint size, IntPtr buffer)
        {
            Id = id;
            InjectionId = injectionId;
            Size = size;
            Buffer = buffer;
        }

        public ObjId Id { get; set; }
        public ObjId InjectionId { get; set; }
        public uint Size { get; set; }
        public IntPtr Buffer { get; set; }
        public uint ItemsCount { get; set; }
        public bool HaveNext { get; set; }
        public bool NotEnoughMemory { get; set; }
    }
}
