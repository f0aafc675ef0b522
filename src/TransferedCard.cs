/// <summary>
/// Pairs a player with a card; ToString shows the player's username and the card's index.
/// </summary>
public class TransferedCard
{
	public PlayerEntity player;

	public Card card;

	public TransferedCard(PlayerEntity player, Card card)
	{
		this.player = player;
		this.card = card;
	}

	public override string ToString()
	{
		return "TransferedCard,player=" + this.player.username + ",card=" + this.card.index;
	}
}
