/// <summary>
/// Saves a command and its issuing seat under keys built from a header; Decode reads back exactly
/// the keys Encode writes.
/// </summary>
public class CommandEntity
{
	public MJCommand command;

	public int issuerSeat = 0;

	public void Encode(string header)
	{
		string prefix = header + "_CommandEntity";
		Root.WriteInt(prefix + "_issuer", issuerSeat);
		command.Encode(prefix);
	}

	public static CommandEntity Decode(string header)
	{
		string prefix = header + "_CommandEntity";
		return new CommandEntity
		{
			issuerSeat = Root.ReadInt(prefix + "_issuer"),
			command = MJCommand.Decode(prefix)
		};
	}
}
