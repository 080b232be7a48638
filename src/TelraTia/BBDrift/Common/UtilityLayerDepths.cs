namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Depths are not listed in numeric order. Compare the values, not their places in this list,
    /// when adding one. For example, PICK_UP_DEPTH (-15) sits between CAR_COLLISION_DEPTH (-16) and
    /// CURRENCY_COLLISION_DEPTH (-14).
    /// </summary>
    public static class UtilityLayerDepths
    {
        public const float DESTRUCTIBLE_HEALTH_BAR = -40f;
        public const float FLYING_ELEMENT_DEPTH = -36f;             //z-indexes the player hit texts
        public const float IN_GAME_HINT_DEPTH = -35f;
        public const float BULLET_PARTICLE_DEPTH = -33f;
        public const float BULLET_LAYER_DEPTH = -31f;
        public const float ABOVE_ELEMENTS_PICKUP_LAYER = -30f;
        public const float ABOVE_ELEMENTS_PLAYER_LAYER = -26f;
        public const float WEATHER_ELEMENTS_DEPTH = -25f;
        public const float EXPLOSION_Z_DEPTH = -10f;
        public const float DRONE_DEPTH = -9f;
        public const float PICK_UP_DEPTH = -15f;
        public const float CAR_COLLISION_DEPTH = -16f;             // Put this higher than currencies depth so the coins pop in front of the player only after colliding.
        public const float CURRENCY_COLLISION_DEPTH = -14f;
        public const float PLAYER_DEPTH = -5f;
        public const float CIVILIAN_CAR_DEPTH = -8f;
        public const float ROBOT_NON_WALL_DEPTH = -4f;
        public const float OBSTACLES_Z = -3f;
        public const float ROAD_SURFACE_OBJECT_DEPTH = -1f;
    }
}
