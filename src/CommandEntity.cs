public class CommandEntity
{
	public MJCommand command;

	public int issuerSeat = 0;

	public void Encode(string header)
	{
		// Decode must build this same prefix, or the issuer and command keys will not be found.
		string header2 = header + "_CommandEntity";
		Root.WriteInt(header2 + "_issuer", issuerSeat);
		// Throws if command is null.
		command.Encode(header2);
	}

	public static CommandEntity Decode(string header)
	{
		string header2 = header + "_CommandEntity";
		return new CommandEntity
		{
			issuerSeat = Root.ReadInt(header2 + "_issuer"),
			command = MJCommand.Decode(header2)
		};
	}
}
