using System;

namespace StaticData.Upgrades
{
    // The vehicle upgrades: each of the five kinds has levels 1 to 5, started for a price in soft currency, run for a
    // time, and finished at once for a price in hard currency.
    public static class UpgradesInfo
    {
        // Tower: +5 attack speed per level.
        public static void ApplyUpgradeTower(vehicle record, int level)
        {
            record.attackspeed.Value += 5 * level;
        }

        // Gun: +5 damage per level.
        public static void ApplyUpgradeGun(vehicle record, int level)
        {
            record.damage.Value += 5 * level;
        }

        // Armor: +150 hardness per level.
        public static void ApplyUpgradeArmor(vehicle record, int level)
        {
            record.hardness.Value += 150 * level;
        }

        // Track: +2 speed per level.
        public static void ApplyUpgradeTrack(vehicle record, int level)
        {
            record.speed.Value += 2 * level;
        }

        // Engine: +3 speed per level.
        public static void ApplyUpgradeEngine(vehicle record, int level)
        {
            record.speed.Value += 3 * level;
        }

        // Starting the upgrade to a level: level * (100 + a tenth of the vehicle's price).
        public static int CalcStartPrice(int level, int vehicleId)
        {
            return Math.Abs(level) * (100 + StaticDb.Instance.vehicle[vehicleId].price.Value / 10);
        }

        // Finishing at once the upgrade to a level: level * (5 + the vehicle's price / 500).
        public static int CalcEndPrice(int level, int vehicleId)
        {
            return Math.Abs(level) * (5 + StaticDb.Instance.vehicle[vehicleId].price.Value / 500);
        }

        // How long the upgrade to a level runs: level * (300 s + the vehicle's price / 10 s).
        public static int CalcTimeSeconds(int level, int vehicleId)
        {
            return Math.Abs(level) * (300 + StaticDb.Instance.vehicle[vehicleId].price.Value / 10);
        }
    }
}
