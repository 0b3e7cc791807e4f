namespace Brasatro.Core
{
    /// <summary>
    /// The paid orders of a day. Each building level has its own plan: each shift
    /// raises the number of items and the time together, up to the plan's ceilings.
    /// </summary>
    public static class LevelOrders
    {
        public readonly struct Plan
        {
            /// <summary>Items an order takes at the start of the day.</summary>
            public readonly int Base;
            /// <summary>Items added each shift after the first (each shift is one order).</summary>
            public readonly int PerShift;
            /// <summary>The order's ceiling.</summary>
            public readonly int Max;
            public readonly int MoneyPerItem;
            /// <summary>The time an order runs at the start of the day.</summary>
            public readonly float Seconds;
            /// <summary>Time added per shift.</summary>
            public readonly float SecondsPerShift;
            /// <summary>
            /// Most shifts the time grows for. Past this the order stops getting longer;
            /// the item count keeps climbing to its own ceiling.
            /// </summary>
            public readonly int MaxExtraTimeSteps;

            public Plan(int baseItems, int perShift, int max, float seconds, float secondsPerShift, int maxExtraTimeSteps, int money)
            { Base = baseItems; PerShift = perShift; Max = max; Seconds = seconds; SecondsPerShift = secondsPerShift; MaxExtraTimeSteps = maxExtraTimeSteps; MoneyPerItem = money; }
        }

        /// <summary>The plan by building level, clamped to the levels the game has.</summary>
        public static Plan PlanFor(int building)
        {
            return Clamp(building) switch
            {
                2 => new Plan(4, 1, 10, 240f, 30f, 5, 120),
                3 => new Plan(6, 1, 14, 300f, 30f, 6, 140),
                4 => new Plan(10, 2, 24, 360f, 30f, 6, 160),
                _ => new Plan(2, 1, 6, 180f, 25f, 4, 100),
            };
        }

        /// <summary>A building level clamped to the ones the game has (1..4).</summary>
        public static int Clamp(int building) => System.Math.Max(1, System.Math.Min(4, building));

        /// <summary>Today's board for a building this size (1 corner bakery ... 4 factory), shift 1, 2...</summary>
        public static OrderBoard For(int building, int shift)
        {
            var plan = PlanFor(building);
            // Shift 1, or anything below it, counts as no extra steps.
            int steps = System.Math.Max(0, shift - 1);
            // Eg level 2, shift 4: 4 + 1×3 = 7 items, capped at 10.
            int required = System.Math.Min(plan.Base + plan.PerShift * steps, plan.Max);
            var (baguette, loaf, croissant, dozen) = Mix(building, required);
            // The time grows only for MaxExtraTimeSteps shifts; eg level 2, shift 9: 240 + 30×5 =
            // 390 s while items reach 10.
            return new OrderBoard(required,
                plan.Seconds + plan.SecondsPerShift * System.Math.Min(steps, plan.MaxExtraTimeSteps),
                plan.MoneyPerItem, croissant, dozen);
        }

        /// <summary>
        /// What an order of `required` items is made of: baguettes, loaves, croissants,
        /// or truck boxes of a dozen.
        /// </summary>
        public static (int Baguette, int Loaf, int Croissant, int Dozens) Mix(int building, int required)
        {
            // A negative count is treated as an empty order.
            required = System.Math.Max(0, required);
            switch (Clamp(building))
            {
                case 2: // The Big Bakery: a quarter of the order is croissants.
                    {
                        // Integer division rounds the croissants down and baguettes take the rest;
                        // eg 7 gives 5 baguettes and 1 croissant.
                        var croissants = required / 4;
                        return (required - croissants, 0, croissants, 0);
                    }
                case 3: // The Workshop: a third of the order is croissants.
                    {
                        var croissants = required / 3;
                        return (required - croissants, 0, croissants, 0);
                    }
                case 4: // The factory's order is what the truck brings: boxes of a dozen.
                    return (0, 0, 0, required);
                default: // The corner bakery's order is baguettes only.
                    return (required, 0, 0, 0);
            }
        }

        /// <summary>What an order is made of, in words for the board.</summary>
        public static string Describe(int building, int required)
        {
            var (baguette, loaf, croissant, dozen) = Mix(building, required);
            // Truck orders are described in boxes only, never mixed with other items.
            if (dozen > 0) return Loc.F(dozen == 1 ? "Truck: {0} box" : "Truck: {0} boxes", dozen);
            var parts = new System.Collections.Generic.List<string>();
            if (baguette > 0) parts.Add(Loc.F(baguette == 1 ? "{0} baguette" : "{0} baguettes", baguette));
            if (loaf > 0) parts.Add(Loc.F(loaf == 1 ? "{0} loaf" : "{0} loaves", loaf));
            if (croissant > 0) parts.Add(Loc.F(croissant == 1 ? "{0} croissant" : "{0} croissants", croissant));
            return parts.Count > 0 ? string.Join(", ", parts) : Loc.T("nothing");
        }
    }

    /// <summary>The playable scenes and how to find them.</summary>
    public static class LevelScenes
    {
        public const string Level1 = "Bakery";
        public const string Level2 = "BakeryBig";
        public const string Level3 = "Atelier"; // The Workshop
        public const string Level4 = "Factory"; // The Factory

        /// <summary>The scene a building level stands for (1: The Corner Bakery, 2: The Big Bakery, 3: The Workshop, 4: The Factory).</summary>
        public static string For(int level) => level switch
        {
            2 => Level2,
            3 => Level3,
            4 => Level4,
            _ => Level1,
        };

        /// <summary>The shop's name for a level.</summary>
        public static string DisplayName(int level) => Loc.T(level switch
        {
            2 => "The Big Bakery",
            3 => "The Workshop",
            4 => "The Factory",
            _ => "The Corner Bakery",
        });
    }
}
