/*
 * Names the four bounty kinds that decide how targets spawn.
 */
namespace LethalBounty
{
    public enum BountyType
    {
        Indoor,
        Outdoor,
        Assassination,
        Daytime
    }
}
