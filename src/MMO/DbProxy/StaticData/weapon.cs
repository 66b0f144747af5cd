namespace MMO.DbProxy.StaticData
{
    // A weapon of the mechs. The code also spells it StaticData.weapon: that class derives from this one and is what
    // StaticDb keeps, so a record converts to either spelling.
    public class weapon
    {
        public DbField<int> id = new DbField<int>();
        public DbField<string> name = new DbField<string>();
        public DbField<string> description = new DbField<string>();
        public DbField<int> weapon_type_id = new DbField<int>();        // EWeaponType
        public DbField<int> weapon_slot_type_id = new DbField<int>();   // EWeaponSlotType
        public DbField<int> is_hard_price = new DbField<int>();         // 1: the price is in hard currency
        public DbField<int> price = new DbField<int>();
        public DbField<int> show_in_game = new DbField<int>();          // 0: not listed in the shop
        public DbField<int> bullet_id = new DbField<int>();
        public DbField<int> bullets_per_attack = new DbField<int>();
        public DbField<int> bullets_count = new DbField<int>();         // in one clip
        public DbField<float> cooldown = new DbField<float>();          // seconds between attacks
        public DbField<float> reload_time = new DbField<float>();       // seconds
        public DbField<float> shoot_delay = new DbField<float>();       // seconds of charge before the shot
        public DbField<float> reticle_zoom = new DbField<float>();      // above 1: a sniper sight
    }
}
