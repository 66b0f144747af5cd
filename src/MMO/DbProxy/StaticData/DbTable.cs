using System.Collections.Generic;

namespace MMO.DbProxy.StaticData
{
    // A static data table: its records by id. Some callers index it with a long id.
    public class DbTable<TRecord> : Dictionary<int, TRecord>
    {
        public TRecord this[long id]
        {
            get { return base[checked((int)id)]; }
            set { base[checked((int)id)] = value; }
        }
    }
}
