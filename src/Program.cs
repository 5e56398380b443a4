using System;
using System.Diagnostics;
using Blocks.Utils;

namespace Blocks
{
	static class Program
	{
		/// <summary>
		/// With a debugger attached, exceptions are left uncaught so the debugger stops at the
		/// fault.
		/// </summary>
		static void Main(string[] args)
		{
			// Check if running with debugger attached
			if (Debugger.IsAttached)
			{
				// run normally 
				using (Blocks game = new Blocks())
				{
					game.Run();
				}
			}
			else
			{
				// Use exception handling
				try
				{
					using (Blocks game = new Blocks())
					{
						game.Run();
					}
				}
				catch (Exception e)
				{
					// The failed game was disposed by its using block before the error screen
					// starts.
					using (ErrorGame game = new ErrorGame(e))
					{
						game.Run();
					}
				}
			}
		}
	}
}
