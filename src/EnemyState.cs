/*
 * Seven labels, Neutral to Defeated, for an enemy's states.
 */
namespace GlobalGameJam2019
{
    public enum EnemyState
    {
        Neutral,
        Taker,
        Alert,
        Aggro,
        Attack,
        Damaged,
        Defeated
    }
}
