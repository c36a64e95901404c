namespace Zeus.Simulation
{
    /// <summary>
    /// A card in a player's deck or hand: which card, at which level, how many, and its design data once linked.
    /// </summary>
    public class CardReference
    {
        public int Id;
        public int Level;
        public int Qty;
        public CardData data;
    }
}
