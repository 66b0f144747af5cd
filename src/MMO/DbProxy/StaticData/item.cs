namespace MMO.DbProxy.StaticData
{
    // A thing the account owns, as the reception server sends it: a weapon, a vehicle (with its upgrade levels) or a
    // custom item; the id columns of the other kinds are null. An upgrade level is n when n levels are done and -n while
    // the upgrade to level n runs. The code also spells it StaticData.item: that class derives from this one and is the
    // one to create, so that an item converts to either spelling.
    public class item
    {
        public DbField<int?> weapon_id = new DbField<int?>();
        public DbField<int?> vehicle_id = new DbField<int?>();
        public DbField<int?> custom_item_id = new DbField<int?>();
        public DbField<int> upgrade_tower = new DbField<int>();
        public DbField<int> upgrade_gun = new DbField<int>();
        public DbField<int> upgrade_armor = new DbField<int>();
        public DbField<int> upgrade_track = new DbField<int>();
        public DbField<int> upgrade_engine = new DbField<int>();
    }
}
