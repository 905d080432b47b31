/*
 * Describes one folder or item entry: an ObjId with its parent, mailbox root, EWS id and type
 * code, plus a display name and item and folder counts.
 */
using System;
using injector;
using AsyncClient.DataTypes.Full;

namespace injector
{
    public class EntityInfo
    {
        public ObjId ID;
        public String name;
        public int itemCnt;
        public int folderCnt;
        public EntityInfo()
        {
        }

        /// <summary>
        /// The counts and type code default to 0. The parent id is written through id.Parent, so
        /// that member must already exist on a new ObjId.
        /// </summary>
        public EntityInfo(UInt64 idObj, UInt64 idParent, UInt64 idMailbox,
            string idEWS, String name, int cntItem = 0, int cntFolder = 0, uint typeObj = 0)
        {
            ObjId id = new ObjId();
            id.Id = idObj;
            id.Parent.Id = idParent;
            id.RootId = idMailbox;
            id.EWSid = idEWS;
	        id.Type = typeObj;
            
            this.ID = id;
            this.name = name;
            this.itemCnt = cntItem;
            this.folderCnt = cntFolder;
        }
        
    }
}
