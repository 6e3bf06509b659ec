/*
 * Boost coins form chains through their PreviousBoostCoin and NextBoostCoin links.
 * CalculateGroupSize walks from any member to the head and the tail of its chain, then writes onto
 * every member the shared size, the coin's own position in the chain and one fresh group id. When
 * a coin is picked up, it reports that index, size and id to the player car.
 */
using Branevia.HorizonChase.Input;

public class BoostCoin : RaceCoin
{
    public int GroupSize { get; private set; }
    public int GroupIndex { get; private set; }
    public int GroupId { get; private set; }

    [ReadOnly]
    public BoostCoin PreviousBoostCoin;
    [ReadOnly]
    public BoostCoin NextBoostCoin;
    /// <summary>
    /// Shared by all boost coins, and each CalculateGroupSize call takes the next value, so
    /// recomputing a chain relabels all of its members with a new id.
    /// </summary>
    private static int _nextGroupId = 0;
    
    public void CalculateGroupSize()
    {
        BoostCoin iter = this;
        GroupSize = 1;

        while (iter.PreviousBoostCoin != null)
        {
            iter = iter.PreviousBoostCoin;
        }
        BoostCoin last = iter;
        while (last.NextBoostCoin != null)
        {
            last = last.NextBoostCoin;
            GroupSize++;
        }

        GroupId = _nextGroupId++;
        int i = 0;
        while (iter != last)
        {
            iter.GroupSize = GroupSize;
            iter.GroupIndex = i++;
            iter.GroupId = GroupId;
            iter = iter.NextBoostCoin;
        }
        last.GroupSize = GroupSize;
        // The tail takes the same GroupId as the members written in the loop above.
        last.GroupIndex = GroupSize - 1;
        last.GroupId = GroupId;
    }
    
    protected override void OnCollect()
    {
        HapticFeedback.Trigger(Track.PlayerCar.PlayerId, EHapticFeedbackType.CoinPickup, EHapticFeedbackSide.Center);
        Track.PlayerCar.OnBoostCollect.SafeCall();
        Track.PlayerCar.BoostCoinCollect(GroupIndex, GroupSize, GroupId);
    }
}
