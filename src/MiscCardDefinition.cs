/*
 * Card definition with display settings and a list of "commodity:amount" reward strings.
 * GetSellRewards parses that list into pairs. ProcessAnyRewards parses either this list or the
 * card's own rewards and passes each usable entry to a callback.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MiscCardDefinition : CardDefinition {
    public int levelUpTime;
    public int maxHeld;
    public string[] stringData;
    public string backgroundColour;
    public string cardIcon;
	public string[] sellReward;

	
	/// <summary>
	/// "gold:50" becomes ("gold", 50). Entries that lack exactly one colon, have an empty name or a
	/// non-integer amount are skipped, while zero and negative amounts are kept. The method returns
	/// an empty list if every entry is skipped.
	/// </summary>
	public List<KeyValuePair<string, int>> GetSellRewards() {
		if (this.sellReward == null) {
			return null;
		}
		
		List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
		
		string[] commodityParts;
		for(int i = 0; i < this.sellReward.Length; i++) {
			commodityParts = this.sellReward[i].Split(new char[]{':'});
			if (commodityParts.Length != 2) {
				continue;
			}
			string commodity = commodityParts[0];
			if (string.IsNullOrEmpty(commodity)) {
				continue;
			}
			int amount;
			if (!int.TryParse(commodityParts[1], out amount)) {
				continue;
			}
			result.Add(new KeyValuePair<string, int>(commodity, amount));
		}
		
		return result;
	}
	
	public void ProcessAnyRewards(MetaCard card, bool firstRewardOnly, RewardDelegate del) {
		// definition in priority if defined...
		string[] rewards = null;
        // The definition's list wins even when it is empty, in which case the card's rewards are
        // ignored.
        if (this.sellReward != null)
        {
            rewards = this.sellReward;
        }
        else if (card != null && card.Rewards != null)
        {
            rewards = card.Rewards;
        }

		if (rewards == null) {
			return;
		}
		
		string[] commodityParts;
		for(int i = 0; i < rewards.Length; i++) {
			commodityParts = rewards[i].Split(new char[]{':'});
			if (commodityParts.Length != 2) {
				continue;
			}
			string commodity = commodityParts[0];
			if (string.IsNullOrEmpty(commodity)) {
				continue;
			}
			int amount;
			if (!int.TryParse(commodityParts[1], out amount)) {
				continue;
			}
			// Unlike GetSellRewards, this skips zero and negative amounts.
			if (amount <= 0) {
				continue;
			}
			if (del != null) {
				del(commodity, amount);
			}
			// Stops after the first valid entry, even if del is null.
			if (firstRewardOnly) {
				break;
			}
		}
	}
	
	public delegate void RewardDelegate(string commodity, int amount);
}
