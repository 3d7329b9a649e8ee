using Sfs2X;

// The SmartFox connection in use, shared by ConnectionGUI (which opens it) and GameManager.
public class SmartFoxConnection
{
	public static SmartFox Connection { get; set; }

	public static bool IsInitialized
	{
		get { return Connection != null; }
	}
}
