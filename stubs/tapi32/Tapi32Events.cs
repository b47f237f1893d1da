// Part of the stand-in for the Windows telephony service (tapi32.c beside it): the hidden window's
// message loop. lineInitializeEx calls Start on its own thread; each event is then posted to that
// thread's SynchronizationContext or, where it has none, delivered from a background thread, which
// ends when the application is shut down and never keeps a program from ending.
using System.Runtime.InteropServices;
using System.Threading;

static class Tapi32Events
{
	[DllImport("Tapi32.dll")] static extern int tapiPending(uint app);
	[DllImport("Tapi32.dll")] static extern void tapiDeliver(uint app);

	static void Start(uint app)
	{
		SynchronizationContext context = SynchronizationContext.Current;
		new Thread(() =>
		{
			for (int n; (n = tapiPending(app)) >= 0; Thread.Sleep(n > 0 ? 20 : 50))
				for (; n > 0; n--)
					if (context != null) context.Post(unused => tapiDeliver(app), null); else tapiDeliver(app);
		}) { IsBackground = true, Name = "TAPI stand-in" }.Start();
	}
}
