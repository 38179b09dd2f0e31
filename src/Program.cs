using System;

public class Program
{
	public static void Main()
	{
		SMSSender sender = new SMSSender();
		sender.load();
		// Blocks until Enter is pressed, then stops the sender.
		Console.ReadLine();
		sender.stop_App();
	}
}
