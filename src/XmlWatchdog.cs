using Achievements;

/// <summary>The parameters that the watchdog (the launcher that started the game) handed over on its pipe
/// (StateWatchdog's channel): game, edition, installation, language, test server, version hash.</summary>
public class XmlWatchdog
{
	private readonly PipeClient channel;

	public XmlWatchdog(PipeClient channel)
	{
		this.channel = channel;
	}

	/// <summary>The value of the named parameter; empty when the launcher did not hand it over.</summary>
	public string Get(string name)
	{
		// Asks the channel on each call; no value is kept here.
		return channel.GetParameter(name);
	}
}
