/*
 * A minimal background service whose start and shutdown hooks only write a console line.
 */
using System;
using SimpleServiceBus.Utilities;

namespace SimpleServiceBus.Tests.Stubs
{
	public class TestBackgroundService : BackgroundServiceBase
	{
		protected override void ShutDownService()
		{
			Console.WriteLine("Flussssshhhhh....");	
		}

		protected override void StartService()
		{
			Console.WriteLine("I'm ALIIIIIIIIVE");
		}
	}
}
