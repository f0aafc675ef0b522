/*
 * Saves an action code and an optional card list under header-derived keys, and restores both from
 * the same keys.
 */
using System.Collections.Generic;

public class MJCommand
{
	public MJAction actionCode;

	public List<Card> actionCards;

	public MJCommand()
	{
	}

	public MJCommand(MJAction actionCode, List<Card> actionCards)
	{
		this.actionCode = actionCode;
		this.actionCards = actionCards;
	}

	public void Encode(string header)
	{
		string prefix = header + "_MJCommand";
		Root.WriteInt(prefix + "_code", (int)this.actionCode);
		if (this.actionCards != null)
		{
			Card.SaveList(this.actionCards, prefix);
		}
	}

	public static MJCommand Decode(string header)
	{
		string prefix = header + "_MJCommand";
		MJCommand mJCommand = new MJCommand();
		mJCommand.actionCode = (MJAction)Root.ReadInt(prefix + "_code");
		// Without a count key, actionCards stays null, matching how Encode skips a null list.
		if (Root.HasKey(prefix + "_count"))
		{
			mJCommand.actionCards = Card.LoadList(prefix);
		}
		return mJCommand;
	}
}
