using MMO.DbProxy.StaticData;

// The static data records that the code spells only as StaticData.X. A column left out of the data file reads as 0;
// the optional ones (vehicle.gold_mult, bullet.interactor2_id) are null then.
namespace StaticData
{
    public class vehicle
    {
        public DbField<int> id = new DbField<int>();
        public DbField<string> name = new DbField<string>();
        public DbField<int> price = new DbField<int>();
        public DbField<int> is_hard_price = new DbField<int>();     // 1: the price is in hard currency
        public DbField<int> show_in_game = new DbField<int>();      // 0: skipped by the mech selection
        public DbField<int> damage = new DbField<int>();
        public DbField<int> attackspeed = new DbField<int>();
        public DbField<int> hardness = new DbField<int>();
        public DbField<int> speed = new DbField<int>();
        public DbField<float> gold_mult;                            // bonus on the battle reward
    }

    // A hat or a parachute: the garage's hat and parachute pages name their own ids.
    public class custom_item
    {
        public DbField<int> id = new DbField<int>();
        public DbField<string> name = new DbField<string>();
        public DbField<int> price = new DbField<int>();
        public DbField<int> is_hard_price = new DbField<int>();
    }

    public class bullet
    {
        public DbField<int> id = new DbField<int>();
        public DbField<int> interactor_id = new DbField<int>();     // what a hit does
        public DbField<float> power = new DbField<float>();
        public DbField<int> interactor2_id;                         // a second effect that lasts interactor2_time seconds
        public DbField<float> interactor2_time = new DbField<float>();
        public DbField<float> power2 = new DbField<float>();
        public DbField<float> life_time = new DbField<float>();     // seconds; the range is life_time * speed
        public DbField<float> speed = new DbField<float>();
        public DbField<float> explosion_radius = new DbField<float>();
        public DbField<int> trajectory_id = new DbField<int>();     // 0 straight, 1 arc, 2 falls on the target, 3 homing
        public DbField<int> bullet_type_id = new DbField<int>();    // 1 explodes on a hit, 2 stays where it was cast
    }

    // An effect of a hit.
    public class interactor
    {
        public DbField<int> id = new DbField<int>();
        public DbField<int> is_damage = new DbField<int>();         // 1: it takes hit points
    }

    // A text of the screens in each language, found by its key.
    public class text
    {
        public DbField<string> key = new DbField<string>();
        public DbField<string> en = new DbField<string>();
        public DbField<string> ru = new DbField<string>();
        public DbField<string> pl = new DbField<string>();
    }
}
